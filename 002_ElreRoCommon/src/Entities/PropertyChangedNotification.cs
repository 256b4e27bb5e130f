using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using ElreRo.Common.Extensions;

namespace ElreRo.Common.Entities
{
    /// <summary>
    /// Base class for that implement ViewModels and the new MVVM Pattern.
    /// 
    /// You should call SetValue in the Setter of a property in your ViewModel in order to properly notify
    /// the control of the binding that the source has changeded should you wish to expose public properties.
    /// 
    /// You should call GetValue in the Getter to ensure thread-safety.  This is helpful should your property
    /// be accessed in both the XAML binding and a backend thread.
    /// 
    /// If you are not utilizing backend threading, then you could access properties directly, as would be normal.
    /// That is 'return myProperty;' and 'myProperty = value;'
    /// 
    /// The entities values are stored in a local dictionary which is created on instantiation. 
    /// </summary>
    public abstract class PropertyChangedNotification : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// While false, SetValue only stores the value. It does not compare with the old value, set
        /// valChanged or raise PropertyChanged, which allows bulk loading without firing events.
        /// </summary>
        public bool EnableNotification = false;

        /// <summary>
        /// Set to true by any notifying SetValue that changed a value. Nothing in this class resets
        /// it to false.
        /// </summary>
        public bool valChanged = false;

        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly object _modelLock = new object();
        /// <summary>
        /// Base Constructor for the abstract class.  This intializes the dictionary of values for the 
        /// inherting class.
        /// 
        /// You should call this constructor if you wish to override it in your derived class.
        /// </summary>
        protected PropertyChangedNotification() { }


        /// <summary>
        /// Returns a shallow copy of the store. Reference values such as lists are shared with this
        /// model.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            LockModel();
            var values = _values.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            UnlockModel();
            return values;
        }

        /// <summary>
        /// LockModel and UnlockModel must be called in pairs on the same thread, because
        /// Monitor.Exit throws if the calling thread does not hold the lock. The lock is reentrant,
        /// so a caller holding it may still use GetValue and SetValue.
        /// </summary>
        public void LockModel()
        {
            Monitor.Enter(_modelLock);
        }
        public void UnlockModel()
        {
            Monitor.Exit(_modelLock);
        }

        /// <summary>
        /// Sets the provided value for the specified property.
        /// </summary>
        /// <typeparam name="T">Type of property</typeparam>
        /// <param name="propertySelector">Property expression</param>
        /// <param name="value">Vaue of the property</param>
        /// <example>
        /// SetValue(() => FirstName, "First Name");
        /// SetValue(() => LastName, "Last Name");
        /// </example>
        protected void SetValue<T>(Expression<Func<T>> propertySelector, T value)
        {
            var propertyName = GetPropertyName(propertySelector);

            SetValue(propertyName, value);
        }

        /// <summary>
        /// Sets the provided value for the specified property.
        /// 
        /// You should call SetValue before making a call to NotifyPropertyChanged in your property setter.
        /// </summary>
        /// <typeparam name="T">Type of property</typeparam>
        /// <param name="propertyName">Name property</param>
        /// <param name="value">Value of the property</param>
        protected void SetValue<T>(string propertyName, T value)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException("Invalid property name", propertyName);
            // Fast path with no notification: the value is written under the lock and nothing is
            // raised.
            if(!EnableNotification)
            {
                LockModel();
                _values[propertyName] = value;
                UnlockModel();
                return;
            }

            // Equality is checked without taking the lock, so it can race with writers on other
            // threads. Only the write below is locked.
            if (_values.ContainsKey(propertyName))
            {
                if (_values[propertyName] != null)
                {
                    // For collections, the ordered comparison result is never used. Lists are
                    // therefore always treated as changed and always notify, even when their
                    // contents are equal. Ordering elements that are not comparable throws, and
                    // that exception is logged.
                    var cList = _values[propertyName] as IEnumerable<object>;
                    if (cList != null && value is IEnumerable<object> nList)
                    {
                        TryCatch.Exec(() =>
                         {
                             var areEquals = cList.OrderBy(s => s).SequenceEqual(nList.OrderBy(s => s));
                         },
                               ex =>
                               {
                                   FileLogger.Log(LogType.Error, $"{ex}");
                               });
                    }
                    else
                    {
                        // Equal scalar values return early, so there is no notification and
                        // valChanged stays unchanged.
                        if (_values[propertyName].Equals(value))
                        {
                            return;
                        }
                    }
                }

                // Reached when the stored value is null or the value is a list. Setting null over
                // null is not a change.
                if (_values[propertyName] == null && value == null)
                {
                    return;//there is no change
                }
            }

            // A new key, or any other change, is stored and notified. PropertyChanged is raised
            // outside the lock so handlers can read the model without deadlocking.
            LockModel();
            valChanged = true;
            _values[propertyName] = value;
            UnlockModel();

            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Get Value from Dictionary for specified property.
        /// 
        /// You should use this call in the Getter of all of your ViewModel properties to ensure thread-safety.
        /// </summary>
        /// <typeparam name="T">Type of Property</typeparam>
        /// <param name="propertySelector">Property Expression</param>
        /// <returns>Value from Dictionary</returns>
        protected T GetValue<T>(Expression<Func<T>> propertySelector)
        {
            var propertyName = GetPropertyName(propertySelector);

            return GetValue<T>(propertyName);
        }

        /// <summary>
        /// Get Value from Dictionary for specified property.
        /// </summary>
        /// <typeparam name="T">Type of Property</typeparam>
        /// <param name="propertyName">Property Name</param>
        /// <returns>Value from Dictionary</returns>
        protected T GetValue<T>(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException("Invalid property name", propertyName);
            LockModel();
            // A first read adds default(T) to the store. From then on the property counts in
            // IsValid, ToDictionary, GetHashCode and GetString. The cast throws if the stored
            // object is not a T.
            if (!_values.TryGetValue(propertyName, out object value))
            {
                value = default(T);
                _values.Add(propertyName, value);
            }
            UnlockModel();
            return (T)value;
        }

        /// <summary>
        /// Runs the DataAnnotations attributes of the named property and returns the first error
        /// message, or an empty string when it is valid.
        /// </summary>
        protected virtual string OnValidate(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException("Invalid property name", propertyName);

            string error = string.Empty;
            var value = GetValue(propertyName);
            var results = new List<ValidationResult>(1);
            var result = Validator.TryValidateProperty(
                  value,
                  new ValidationContext(this, null, null)
                  {
                      MemberName = propertyName
                  },
                  results);

            if (!result)
            {
                var validationResult = results.First();
                error = validationResult.ErrorMessage;
            }
            return error;
        }
        public bool IsValid()
        {
            // Only properties already in the store are validated, so a property never read or
            // written is skipped.
            LockModel();
            var valid = _values.All(vkp => string.IsNullOrEmpty(OnValidate(vkp.Key)));
            UnlockModel();
            return valid;

        }
        public bool IsValid(string name)
        {
            // An unknown or untouched name counts as invalid rather than being validated.
            if (!_values.ContainsKey(name))
                return false;
            return string.IsNullOrEmpty(OnValidate(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public delegate void NotifyPropertyChangedDelegate(string propertyName);
        /// <summary>
        /// Raises a single change event named after the first stored key, so a listener sees one
        /// notification for the whole model. This throws if nothing has been stored yet.
        /// </summary>
        public void SendModelChanghedEvent()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(_values.Keys.First()));
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyPropertyChanged<T>(Expression<Func<T>> propertySelector)
        {
            var propertyName = GetPropertyName(propertySelector);
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        string IDataErrorInfo.Error
        {
            // WPF reads Error when validating through IDataErrorInfo, so any binding that does
            // this will throw.
            get { throw new NotSupportedException("IDataErrorInfo.Error is not supported, use IDataErrorInfo.this[propertyName] instead."); }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get { return OnValidate(propertyName); }
        }


        /// <summary>
        /// Get Property name from expression.
        /// </summary>
        /// <param name="expression">Lambda Expression</param>
        /// <returns>Name of Property</returns>
        string GetPropertyName(LambdaExpression expression)
        {
            // Only member access lambdas are accepted, such as () => Name. Any other expression
            // body throws InvalidOperationException.
            var memberExpression = expression.Body as MemberExpression;
            if (memberExpression == null)
                throw new InvalidOperationException();

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// When the name is not yet stored, its value is read through the property descriptor and
        /// cached. That getter may run GetValue&lt;T&gt;, which already adds the key, so the key is set
        /// rather than added.
        /// </summary>
        object GetValue(string propertyName)
        {
            if (!_values.TryGetValue(propertyName, out object value))
            {
                var propertyDecriptor = TypeDescriptor.GetProperties(GetType()).Find(propertyName, false);
                if (propertyDecriptor == null)
                    throw new ArgumentException("Invalid property name", propertyName);
                value = propertyDecriptor.GetValue(this);
                LockModel();
                _values[propertyName] = value;
                UnlockModel();
            }

            return value;
        }


        /// <summary>
        /// Warns the developer if this Entity does not have
        /// a public property with the specified name.
        /// This method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                throw new Exception("Invalid property name: " + propertyName);
            }
        }


        /// <summary>
        /// Copies every public property of the runtime source type by name into the store,
        /// including ones this model does not declare. A source getter that throws stops the copy
        /// partway through.
        /// </summary>
        public void SetValuesFrom<T>(T source) 
        {
            if (source == null) return;
            foreach (PropertyInfo p in source.GetType().GetProperties()) {
                SetValue(p.Name, p.GetValue(source));
            }
        } 


        /// <summary>
        /// Generate GetHashCode 
        /// </summary>
        /// <returns>Int</returns>
        public override int GetHashCode()
        {
            // Keys are sorted so the hash does not depend on insertion order. The multiplier 397
            // spreads the bits, and unchecked lets overflow wrap around.
            unchecked
            {
                var result = 0;
                LockModel();
                foreach (var kvp in _values.OrderBy(vk=>vk.Key))
                {
                    result = (result * 397) ^ kvp.Key.GetHashCode();
                    if (kvp.Value != null)
                        result = (result * 397) ^ kvp.Value.GetHashCode();
                }
                UnlockModel();
                return result;
            }
        }

        /// <summary>
        /// Builds a key-ordered text dump. Nested OnDemandModel values are expanded recursively,
        /// and all other values use ToString.
        /// </summary>
        public string GetString() {
            var result = "";
            LockModel();
            foreach (var kvp in _values.OrderBy(vk => vk.Key)) {
                var omodel = kvp.Value as OnDemandModel;
                if (omodel != null) {
                    result = result + "[" + kvp.Key+":"+omodel.GetString()+"]";
                } else {
                    result = $"{result}[{kvp.Key}:{kvp.Value}]";
                }

            }
            UnlockModel();
            return result;
        }
    }
}

/*
 * Deep-copies an object by writing it as XAML into memory and reading it back. It returns null
 * when the input is null or the result is not a T.
 */
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace ElreRo.Extensions
{
    public static class Xaml
    {
        public static T XamlClone<T>(this T original) where T : class {
            if (original == null)
            {
                return default(T);
            }
            
            object copy;
            using (MemoryStream recorder = new MemoryStream())
            {
                XamlWriter.Save(original, recorder);
                // The stream must be rewound because Save leaves its position at the end, where
                // Load would otherwise start reading.
                recorder.Seek(0, SeekOrigin.Begin);
                copy = XamlReader.Load(recorder);
            }
            if (copy is T)
            {
                return (T) copy;
            }
            else
            {
                return default(T);
            }
        }
    }
}

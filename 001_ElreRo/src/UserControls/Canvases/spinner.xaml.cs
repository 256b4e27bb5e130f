/*
 * Draws an animated arc spinner. All instances share one static model, the same angles and one
 * background loop. When any instance's visibility changes, every live instance is checked. If any
 * is visible in the main window, the loop is started unless it is already running; otherwise the
 * loop is told to stop. Every 10 ms a tick rotates the figure 5 degrees, moves the arc's end angle
 * by 2 degrees, and recomputes the arc points into the model that each canvas is bound to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ElreRo.Common.Entities;
using ElreRo.Extensions;
using ElreRo.Windows;

namespace ElreRo.UserControls.Canvases
{
    /// <summary>
    /// Interaction logic for spinner.xaml
    /// </summary>
    public partial class spinner : UserControl
    {
        /// <summary>
        /// Shared by every instance; each canvas uses it as its DataContext, so all spinners show
        /// the same frame.
        /// </summary>
        private static SpinnerModel _model;

        private static double _startAngle = 0;
        private static double _endAngle = 90;
        private static bool _increase = true;
        /// <summary>
        /// Starts true, so no loop runs until the first visibility change finds a visible spinner.
        /// </summary>
        private static bool stopSpin = true;

        /// <summary>
        /// Guards model creation, the instance list and the start of the loop task.
        /// </summary>
        private static object sLock = new object();

        /// <summary>
        /// Every constructed spinner is kept here, weakly so closed ones can go, so that visibility
        /// can be judged across all instances, not only the one whose visibility changed.
        /// </summary>
        private static List<WeakReference<spinner>> instancesList = new List<WeakReference<spinner>>();

        public spinner()
        {
            InitializeComponent();
            lock (sLock)
            {
                if (_model == null)
                {
                    // Width comes from the first instance's canvas only; later instances reuse
                    // that value whatever their own size.
                    _model = new SpinnerModel {Width = this.Canvas.Width};
                    _model.EnableNotification = true;
                }

                Canvas.DataContext = _model;
                
                // Dead references are pruned on each construction, so the list does not keep
                // growing.
                instancesList.RemoveAll(w => !w.TryGetTarget(out _));
                instancesList.Add(new WeakReference<spinner>(this));
                
                this.IsVisibleChanged += Spinner_IsVisibleChanged;
            }
        }

        private void Spinner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            lock (sLock)
            {
                // All instances are checked, not just the sender, so hiding one spinner does not
                // stop the loop while another stays visible.
                var anyIsVisibleToUser = instancesList.Any(w => w.TryGetTarget(out var s) && s.IsUserVisibleInContainer(MainWindow.Instance()));
                if (anyIsVisibleToUser)
                {
                    stopSpin = false;

                    // At most one loop is started at a time; a finished loop is replaced by a new
                    // one.
                    if (_spinnerTask == null || _spinnerTask.IsCompleted)
                    {
                        _spinnerTask = Task.Run(async () => await Run());
                    }
                }
                else
                {
                    stopSpin = true;
                }
            }
        }

        private static Task _spinnerTask;

        static async Task Run()
        {
            // The flag is checked once per pass, so after stopSpin becomes true at most one more
            // tick runs.
            while (!stopSpin)
            {
                await Task.Delay(10);
                Tick();
            }
        }

        private static void Tick()
        {
            _model.RotateTransformAngle += 5;

            // End angle sweeps up and down: from 90 it rises by 2 until it reaches 302 (>300),
            // then falls until it reaches 58 (<60), then rises again.
            _endAngle += _increase ? 2 : -2;

            if (_endAngle > 300)
                _increase = false;

            if (_endAngle < 60)
                _increase = true;

            UpdateArc();
        }

        private static void UpdateArc()
        {
            var start = ConvertToRadians(_startAngle < 0 ? _startAngle + 2 * Math.PI : _startAngle);
            var end = ConvertToRadians(_endAngle < 0 ? _endAngle + 2 * Math.PI : _endAngle);

            // Keeps the end angle ahead of the start angle by adding one full turn when it falls
            // behind.
            if (end < start)
                end += 2 * Math.PI;

            // The arc radius is half the width minus 2, keeping the stroke inside the canvas.
            var center = new Point(_model.Width / 2, _model.Width / 2);

            // For example, with end at 90° the span is π/2, so this gives true; at 270° the span
            // is 3π/2, so false.
            _model.ArcSegmentIsLargeArc = Math.Abs(end - start) < Math.PI;
            // Example with Width 100 and end at 90°: (50,50) + (0,1)·48 = (50,98).
            _model.ArcSegmentPoint = center + new Vector(Math.Cos(end), Math.Sin(end)) * (_model.Width / 2 - 2);
            _model.PathFigureStartPoint = center + new Vector(Math.Cos(start), Math.Sin(start)) * (_model.Width / 2 - 2);
        }

        private static double ConvertToRadians(double angle)
        {
            return (Math.PI / 180) * angle;
        }


        /// <summary>
        /// Geometry and rotation values bound to the canvas; Tick updates them each frame through
        /// SetValue.
        /// </summary>
        private class SpinnerModel: PropertyChangedNotification
        {
            public Point ArcSegmentPoint
            {
                get => GetValue(() => ArcSegmentPoint);
                set => SetValue(() => ArcSegmentPoint, value);
            }
            public bool ArcSegmentIsLargeArc
            {
                get => GetValue(() => ArcSegmentIsLargeArc);
                set => SetValue(() => ArcSegmentIsLargeArc, value);
            }
            public Point PathFigureStartPoint
            {
                get => GetValue(() => PathFigureStartPoint);
                set => SetValue(() => PathFigureStartPoint, value);
            }
            public double RotateTransformAngle
            {
                get => GetValue(() => RotateTransformAngle);
                set => SetValue(() => RotateTransformAngle, value);
            }
            public double Width
            {
                get => GetValue(() => Width);
                set => SetValue(() => Width, value);
            }
        }
    }
}

// Stand-in for the SignaturePad.Forms package (not served here): only what CyriLio calls, plus AddStroke so a
// driver can sign. The pad keeps the points of the user's strokes.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : View
    {
        private readonly List<Point> _points = new List<Point>();

        /// <summary>Raised after a stroke is drawn.</summary>
        public event EventHandler StrokeCompleted;

        /// <summary>Raised after Clear.</summary>
        public event EventHandler Cleared;

        /// <summary>The points of all strokes, in drawing order; setting replaces them and raises nothing.</summary>
        public IEnumerable<Point> Points
        {
            get => _points.ToArray();
            set
            {
                _points.Clear();
                if (value != null) _points.AddRange(value);
            }
        }

        /// <summary>Draws one stroke: appends its points and raises StrokeCompleted.</summary>
        public void AddStroke(IEnumerable<Point> stroke)
        {
            _points.AddRange(stroke);
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            _points.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }
    }
}

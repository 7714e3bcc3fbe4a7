using System;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    /// <summary>
    /// Holds a view (an attached image) that the user zooms with two fingers: the pinch scales the
    /// content between its own size and MaxScale, around the pinch point.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        public double MaxScale { get; set; } = 4;
        double startScale = 1;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;
            switch (e.Status)
            {
                case GestureStatus.Started:
                    startScale = Content.Scale;
                    Content.AnchorX = e.ScaleOrigin.X;
                    Content.AnchorY = e.ScaleOrigin.Y;
                    break;
                case GestureStatus.Running:
                    startScale = Math.Max(1, Math.Min(MaxScale, startScale * e.Scale));
                    Content.Scale = startScale;
                    break;
            }
        }
    }
}

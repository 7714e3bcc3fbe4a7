/*
 * Detects horizontal swipes made with a set number of fingers and reports their direction through
 * InvokeSwipeDetected. It records the first pointer's X on a down event and again on each move,
 * then compares the two values when a further pointer lifts. Any event whose pointer count differs
 * from NumberOfTouch resets both positions.
 */
using System;
using Android.Views;
using Java.Lang;
using Xamarin.Forms;
using Object = Java.Lang.Object;

namespace RalriVio.Droid.Listeners
{
    public class TouchListener : Object, Android.Views.View.IOnTouchListener
    {
        int startPositionX = 0;
        int currentPositionX = 0;
        /// <summary>
        /// A swipe must move farther than this horizontally; vertical movement is never checked.
        /// </summary>
        int minDistance = 20;

        /// <summary>
        /// Pointer count a gesture must have to be tracked. At its default of 0, no event ever
        /// matches.
        /// </summary>
        public int NumberOfTouch { get; set; }
        public Action<SwipeDirection> InvokeSwipeDetected { get; set; }


        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
            HandleTouch(e);
            // Returning true consumes every touch event, so the view does not handle them itself.
            return true;
        }

        void HandleTouch(MotionEvent m)
        {
            var pointerCount = m.PointerCount;

            if (pointerCount == NumberOfTouch)
            {
                MotionEventActions maskedAction = m.ActionMasked;
                int actionIndex = m.ActionIndex;

                switch (maskedAction)
                {
                    case MotionEventActions.Down:
                        startPositionX = (int)m.GetX();
                        break;
                    // A plain Up resets the current position and never reports a swipe.
                    case MotionEventActions.Up:
                        currentPositionX = 0;
                        break;
                    case MotionEventActions.Move:
                        currentPositionX = (int)m.GetX();
                        break;
                    case MotionEventActions.PointerDown:
                        startPositionX = (int)m.GetX();
                        break;
                    case MotionEventActions.PointerUp:
                        // Checked only on PointerUp, which Android reports while the lifting
                        // pointer is still counted. For example, with NumberOfTouch 2, a start of
                        // 300 and a last move at 250 give a distance of 50 and a Left swipe.
                        var distance = (startPositionX - currentPositionX);

                        if (System.Math.Abs(distance) > minDistance)
                        {
                            //Left
                            if (startPositionX > currentPositionX)
                            {
                                 InvokeSwipeDetected?.Invoke(SwipeDirection.Left);
                            }

                            //Right
                            if (startPositionX < currentPositionX)
                            {
                                InvokeSwipeDetected?.Invoke(SwipeDirection.Right);
                            }
                        }
                        break;
                }
            }
            else
            {
                startPositionX = 0;
                currentPositionX = 0;                        

            }
        }

    }
}

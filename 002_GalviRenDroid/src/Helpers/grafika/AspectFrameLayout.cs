using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalviRen.Helpers;
using System;

namespace GalviRen.Droid.Helpers.grafika
{
    /// <summary>
    /// Layout that can resize its children to match a specified aspect ratio.
    /// Adapted from AspectFrameLayout.java from Android's Grafika examples.
    /// </summary>
	public class AspectFrameLayout : FrameLayout
	{
        const string TAG = "AspectFrameLayout";
        private ILogger logger = new Logger();
        /// <summary>
        /// Any value not above zero makes OnMeasure pass the incoming specs through unchanged.
        /// </summary>
        private double mTargetAspect = -1.0; // initially use default window size

		public AspectFrameLayout(Context context) : base(context)
		{
		}

		public AspectFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// Sets the desired aspect ratio. The value is <code>width / height</code>.
		/// </summary>
		/// <param name="aspectRatio"> The desired width/height ratio. </param>
		public void SetAspectRatio(double aspectRatio)
		{
			// Zero is accepted and, like the initial -1, leaves measurement untouched.
			if (aspectRatio < 0)
			{
				throw new Java.Lang.IllegalArgumentException();
			}
            logger.Log(TAG, "Setting aspect ratio to " + aspectRatio + " (was " + mTargetAspect + ")");
			// Setting an equal value skips RequestLayout.
			if (mTargetAspect != aspectRatio)
			{
				mTargetAspect = aspectRatio;
				RequestLayout();
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			logger.Log(TAG, "onMeasure target=" + mTargetAspect + " width=[" + MeasureSpec.ToString(widthMeasureSpec) + "] height=[" + MeasureSpec.ToString(heightMeasureSpec) + "]");

			// Target aspect ratio will be < 0 if it hasn't been set yet.  In that case,
			// we just use whatever we've been handed.
			if (mTargetAspect > 0)
			{
				// Sizes are taken whatever the spec mode is.
				int initialWidth = MeasureSpec.GetSize(widthMeasureSpec);
				int initialHeight = MeasureSpec.GetSize(heightMeasureSpec);

				// factor the padding out
				int horizPadding = PaddingLeft + PaddingRight;
				int vertPadding = PaddingTop + PaddingBottom;
				initialWidth -= horizPadding;
				initialHeight -= vertPadding;

				// For example, 1080×1920 with no padding and target 0.75 gives a view ratio of
				// 0.5625. The difference is +0.333, so height becomes 1080 / 0.75 = 1440.
				double viewAspectRatio = (double)initialWidth / initialHeight;
				double aspectDiff = mTargetAspect / viewAspectRatio - 1;

				// Within 1%, the original specs are passed on untouched.
				if (System.Math.Abs(aspectDiff) < 0.01)
				{
                    logger.Log(TAG, "aspect ratio is good (target=" + mTargetAspect + ", view=" + initialWidth + "x" + initialHeight + ")");
				}
				else
				{
					// We're not within 1% of correct aspect ratio.
					if (aspectDiff > 0)
					{
						// limited by narrow width; restrict height
						initialHeight = (int)(initialWidth / mTargetAspect);
					}
					else
					{
						// limited by short height; restrict width
						initialWidth = (int)(initialHeight * mTargetAspect);
					}
                    logger.Log(TAG, "new size=" + initialWidth + "x" + initialHeight + " + padding " + horizPadding + "x" + vertPadding);
					initialWidth += horizPadding;
					initialHeight += vertPadding;
					// Exactly forces the frame, and so its children, to measure at the corrected
					// size with padding added back.
					widthMeasureSpec = MeasureSpec.MakeMeasureSpec(initialWidth, MeasureSpecMode.Exactly);
					heightMeasureSpec = MeasureSpec.MakeMeasureSpec(initialHeight, MeasureSpecMode.Exactly);
				}
			}
						
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}
	}
}

/*
 * A SeekBar that paints a row of colored segments behind its track. Each segment's width is a
 * percentage of the view width, taken from the list given to InitData. The stock thumb and track
 * are then drawn over the segments.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System.Collections.Generic;

namespace GalviRen.Droid.Helpers.UI
{
    public class ProgressItem
    {
        public Color Color;
        /// <summary>
        /// A percentage from 0 to 100 of the bar's full width.
        /// </summary>
        public float ProgressItemPercentage;
    }

    public class CustomSeekBar : SeekBar
    {
        private List<ProgressItem> mProgressItemsList;

        public CustomSeekBar(Context context) : base(context)
        {
        }

        public CustomSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public CustomSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected CustomSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void InitData(List<ProgressItem> progressItemsList)
        {
            // The list is kept by reference; InitData does not request a redraw, so changes appear
            // on the next draw.
            mProgressItemsList = progressItemsList;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnDraw(Canvas canvas)
        {
            // When the list is null or empty, nothing is drawn, not even base.OnDraw, so the stock
            // bar does not appear.
            if (mProgressItemsList != null && mProgressItemsList.Count > 0)
            {

                int width = Width;
                int height = Height;

                int thumbPos = ThumbOffset;

                int lastProgressX = 0;
                int progressItemWidth, progressItemRight;

                for (int i = 0; i < mProgressItemsList.Count; i++)
                {
                    ProgressItem progressItem = mProgressItemsList[i];

                    Paint progressPaint = new Paint();
                    progressPaint.Color = progressItem.Color;

                    // Widths are cut down to whole pixels. For example, 25% of 400 px is 100.
                    progressItemWidth = (int)(progressItem.ProgressItemPercentage * width / 100);

                    progressItemRight = lastProgressX + progressItemWidth;

                    // The last segment is stretched or cut to the right edge to absorb rounding.
                    // For example, 33.3, 33.3 and 33.4 of 400 px give 133 each, ending at 399, so
                    // the last segment is extended to 400.
                    if (i == mProgressItemsList.Count - 1 && progressItemRight != width)
                    {
                        progressItemRight = width;
                    }
                    Rect progressRect = new Rect();
                    // Each rectangle is inset from the top and bottom by half of ThumbOffset.
                    progressRect.Set(lastProgressX, thumbPos / 2, progressItemRight, height - thumbPos / 2);
                    canvas.DrawRect(progressRect, progressPaint);

                    lastProgressX = progressItemRight;

                }

                // Base drawing comes after the segments, so the thumb and track appear on top of
                // them.
                base.OnDraw(canvas);
            }
        }
    }
}

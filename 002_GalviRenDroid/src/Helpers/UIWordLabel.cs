/*
 * A word label that places itself centered on a given point once its own size is known. It is
 * created invisible and listens for global layout. On the first layout it clamps its horizontal
 * center so the label stays 10 px inside the frame. It then writes margins into the layout params
 * it was given, becomes visible and stops listening.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GalviRen.Droid.Helpers;
using GalviRen.Entities;
using GalviRen.Maths;
using Point = GalviRen.Maths.Point;
using Resource = GalviRen.Droid.Resource;

namespace GalviRen.Droid.Helpers
{
    public class UIWordLabel : TextView, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private Point _position;
        private WordItem _word;
        private int _frameWidth;
        private RelativeLayout.LayoutParams _layoutParams;

        public UIWordLabel(Context context, WordItem word, int frameWidth, int frameHeight, Point position, RelativeLayout.LayoutParams layoutParams) : base(context)
        {
            this._position = position;
            this._word = word;
            this._frameWidth = frameWidth;
            this._layoutParams = layoutParams;

            // The spaces around the word give padding inside the label's background.
            base.Text = $" {word.Word} ";
            SetTextColor(Color.Black);
            TextSize = 18;

            // The label stays invisible until OnGlobalLayout has placed it, so it never shows at
            // its default spot.
            Visibility = ViewStates.Invisible;
            SetBackgroundResource(Resource.Drawable.labelstyle);

            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        #region ViewTreeObserver.IOnGlobalLayoutListener
        public void OnGlobalLayout()
        {
            int width = Width;
            int height = Height;

            // Clamp at the left edge. For example, width 100 and x 30 give 30 - 50 < 0, so x
            // becomes 60 and the label starts at 10.
            if (this._position.x - width / 2 < 0)
            {
                this._position.x = width / 2 + 10;
            }

            // Clamp at the right edge. For example, frame 500, width 100 and x 480 give 530 > 500,
            // so x becomes 480 - (530 - 490) = 440 and the right edge is at 490.
            if (this._position.x + width / 2 > this._frameWidth)
            {
                this._position.x = (this._position.x) - (this._position.x + width / 2 - (this._frameWidth - 10));
            }

            // The margins convert the center point into a top-left corner, in the params object
            // the caller passed in.
            this._layoutParams.LeftMargin = (int)this._position.x - width / 2;
            this._layoutParams.TopMargin = (int)this._position.y - height / 2;
            this.Visibility = ViewStates.Visible;
            this.Text = $" {_word.Word} ";

            // The listener is removed so positioning happens only once; otherwise every later
            // layout pass would run it again.
            this.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
        }
        #endregion
    }
}

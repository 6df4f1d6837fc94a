/*
 * A vertical picker that draws a list of strings in rows of fixed height and treats the row in the
 * middle of its visible window as selected. The selection is held in ScrollY: row i is centred
 * when ScrollY equals (i - _halfDisplaySize) * _cellHeight, so ScrollY goes negative near the top
 * of the list. Touches go to a gesture listener that drags with damping past the ends, flings
 * through an OverScroller, or moves a tapped row to the centre. ComputeScroll then advances the
 * scroller, works out the selected index from ScrollY, raises Picked when that index changes, and
 * snaps to the exact row once a fling or tap animation ends. KeyboardExtensions maps Xamarin.Forms
 * keyboard presets to Android input-type flags.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Math = Java.Lang.Math;
namespace Galtadex.Mobile.Droid
{
	public class WheelView : View
	{
		private const string TAG = "PickerView";

		/// <summary>
		/// Row height: text size plus vertical padding on both sides, set once in Init.
		/// </summary>
		private float _cellHeight;

		private float _cellPaddingH;

		private float _cellPaddingV;

		/// <summary>
		/// Width of the widest row. It starts at text size plus horizontal padding and
		/// MeasureCellWidth only ever widens it.
		/// </summary>
		private float cellWidth;

		private Context _context;

		private int _displaySize;

		private Color _dividerColor;

		private float _dividerScale;

		/// <summary>
		/// Set when a fling starts; ComputeScroll clears it and snaps once the scroller finishes.
		/// </summary>
		private bool _fling;

		private GestureDetectorCompat _gestureDetector;

		/// <summary>
		/// Number of rows shown above and below the selected row; stays 2 until Init reads the
		/// display size (5 / 2 = 2).
		/// </summary>
		private int _halfDisplaySize = 2;

		private int _lastSelectIndex;

		/// <summary>
		/// Extra rows drawn beyond the window and allowed as over-scroll; Init makes this at least
		/// 2.
		/// </summary>
		private int _maxOverScrollSize;

		private Paint _paint;

		/// <summary>
		/// Set during a drag; OnTouchEvent clears it on finger-up and snaps.
		/// </summary>
		private bool _scroll;

		private OverScroller _scroller;

		private int _selectIndex;

		/// <summary>
		/// Text drawn for rows that fall outside the list.
		/// </summary>
		private string _blankStr = "-";

		private IList<string> _selections;

		private int _size;

		/// <summary>
		/// Set by a tap; ComputeScroll clears it and snaps when the tap animation ends.
		/// </summary>
		private bool _tapUp;

		private Color _textColor;

		private float _textSize;

		public WheelView(Context context) : base(context)
		{
			Init(null);
		}

		public WheelView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init(attrs);
		}

		public WheelView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Init(attrs);
		}

		public event EventHandler<PickedEventArgs> Picked;

		public override void ComputeScroll()
		{
			// While an animation runs, follow the scroller and update the selection on every
			// frame. Returning early means the snap happens only after the animation ends.
			if (_scroller.ComputeScrollOffset())
			{
				ScrollTo(0, _scroller.CurrY);

				RefreshSelectedIndex();
				return;
			}

			// Snapping starts a new scroll, so ComputeScroll runs again; clearing the flag first
			// stops the snap from repeating.
			if (_fling)
			{
				_fling = false;
				autoScrollY();
			}

			if (_tapUp)
			{
				_tapUp = false;
				autoScrollY();
			}
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			var result = _gestureDetector.OnTouchEvent(e);

			// Handles the end of a plain drag only; flings and taps snap themselves in
			// ComputeScroll.
			if (!_fling && !_tapUp && _scroll && e.Action == MotionEventActions.Up)
			{
				_scroll = false;

				var dy = 0;
				// Past the first row it returns to row 0's position, past the last row it returns
				// to the last row's, and otherwise it goes to the selected row. With _cellHeight
				// 50, half 2 and ScrollY -130: dy = -100 + 130 = 30.
				if (ScrollY < -_halfDisplaySize * _cellHeight)
				{
					dy = (int) (-_halfDisplaySize * _cellHeight - ScrollY);
				}
				else if (ScrollY > (_size - 1 - _halfDisplaySize) * _cellHeight)
				{
					dy = (int) ((_size - 1 - _halfDisplaySize) * _cellHeight - ScrollY);
				}
				else
				{
					dy = (int) ((_selectIndex - _halfDisplaySize) * _cellHeight - ScrollY);
				}
				ScrollToY(dy);

				result = true;
			}

			return result || base.OnTouchEvent(e);
		}

		public void Select(int index, bool forceScrollTo = false)
		{
			// Out-of-range indices are ignored. The jump is immediate, not animated, and it does
			// not raise Picked.
			if (index >= 0 && index < _size && (_selectIndex != index || forceScrollTo))
			{
				_selectIndex = index;

				ScrollTo(0, (int) (_cellHeight * (_selectIndex - _halfDisplaySize)));

				Invalidate();
			}
		}

		public void SetBlankStr(string blankStr)
		{
			_blankStr = blankStr == null ? "-" : blankStr;
			Invalidate();
		}
		#region Setter

		public void SetSelections(IList<string> selections)
		{
			if (selections != null && selections.Count > 0)
			{
				// The middle item is selected by default; 7 items give index 3.
				_selectIndex = selections.Count/2;
			}
			else
			{
				_selectIndex = 0;
			}
			SetSelections(selections, _selectIndex);
		}

		public void SetSelections(IList<string> selections, int selectIndex)
		{
			_selections = selections;
			_size = _selections == null ? 0 : _selections.Count;

			MeasureCellWidth();

			// Forced so that a new list scrolls into place even when the index is unchanged.
			Select(selectIndex, true);
		}

		#endregion

		#region Override view's methods

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			var width = MeasuredWidth;
			// The dividers span a _dividerScale fraction of the content width, centred. With width
			// 200, no padding and scale 0.8, 20 px are left on each side.
			var halfLineLength = (width - PaddingLeft - PaddingRight)*(1 - _dividerScale)/2;
			var lineWeight = dp(1);
			var selectedIndexTopY = 0;
			// The visible top in content coordinates is ScrollY, so the first divider sits
			// _halfDisplaySize rows below it and the second one row lower, bracketing the centre
			// row.
			var selectedIndexBottomY = selectedIndexTopY + _halfDisplaySize*_cellHeight + ScrollY;
			var left = PaddingLeft;
			var startX = left + halfLineLength;
			var startY = selectedIndexBottomY;
			var stopX = PaddingLeft + (width - halfLineLength - PaddingLeft - PaddingRight);
			var stopY = startY;
			_paint.SetStyle(Paint.Style.Stroke);
			_paint.StrokeWidth = lineWeight;
			_paint.Color = _dividerColor;

			canvas.DrawLine(startX, selectedIndexBottomY, stopX, stopY, _paint);
			selectedIndexBottomY = stopY = stopY + _cellHeight;
			canvas.DrawLine(startX, selectedIndexBottomY, stopX, stopY, _paint);

			_paint.Color = _textColor;
			_paint.SetStyle(Paint.Style.Fill);
			_paint.TextAlign = Paint.Align.Center;
			var x = width/2f;
			var ascent = Math.Abs(_paint.GetFontMetrics().Ascent);
			var ascent2 = Math.Abs(_paint.GetFontMetrics().Descent);
			// Half of ascent minus descent, added to a row's midpoint, gives a baseline that
			// centres the text vertically.
			var fm = (ascent - ascent2) / 2;
			var firstCellStartY = selectedIndexTopY + _cellHeight / 2 + fm;
			// Only rows near the selection are drawn, with _maxOverScrollSize extra rows on each
			// side so over-scrolled areas show the blank text. Positions are in content
			// coordinates, which the view's scroll offsets.
			var startSelectIndex = _selectIndex - _halfDisplaySize - _maxOverScrollSize;
			var stopSelectIndex = _selectIndex + _halfDisplaySize + _maxOverScrollSize;
			var y = startSelectIndex*_cellHeight;
			for (var index = startSelectIndex; index <= stopSelectIndex; index++, y = y + _cellHeight)
			{
				string str;
				if (index >= 0 && index < _size)
				{
					str = _selections[index];
				}
				else
				{
					str = _blankStr;
				}

				canvas.DrawText(str, x, y + firstCellStartY, _paint);
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(MeasureWidth(widthMeasureSpec), MeasureHeight());
		}

		#endregion

		#region private methods

		private void autoScrollY()
		{
			// Distance from the current ScrollY to the centred position of _selectIndex.
			var dy = (int) ((_selectIndex - _halfDisplaySize)*_cellHeight - ScrollY);
			ScrollToY(dy);
		}

		private int dp(float dp)
		{
			// Converts dp to pixels, rounding to the nearest pixel.
			return (int) (_context.Resources.DisplayMetrics.Density*dp + 0.5);
		}

		private void Init(IAttributeSet attrs)
		{
			_context = Context;

			var resources = _context.Resources;
			// Defaults: text size 25 dp, vertical padding half the text size, horizontal padding a
			// fifth of it, divider scale 0.8 capped at 1, and 5 rows shown. A 50 px text size
			// gives a 100 px row.
			var typedArray = _context.ObtainStyledAttributes(attrs, Resource.Styleable.PickerView, 0, 0);

			if (typedArray != null)
			{
				try
				{
					_textSize = typedArray.GetDimension(Resource.Styleable.PickerView_pvTextSize, dp(25));
					_cellPaddingV = typedArray.GetDimension(Resource.Styleable.PickerView_pvTextPaddingV, _textSize/2);
					_cellPaddingH = typedArray.GetDimension(Resource.Styleable.PickerView_pvTextPaddingH, _textSize/5);
					_cellHeight = _textSize + 2*_cellPaddingV;
					cellWidth = _textSize + 2*_cellPaddingH;
					_textColor = typedArray.GetColor(Resource.Styleable.PickerView_pvTextColor, Color.Black);
					_dividerColor = typedArray.GetColor(Resource.Styleable.PickerView_pvDividerColor,
						resources.GetColor(Resource.Color.indicator_color));
					_dividerScale = typedArray.GetFraction(Resource.Styleable.PickerView_pvDividerScale, 1, 1, 0.8f);
					_dividerScale = Math.Min(_dividerScale, 1.0f);
					_displaySize = typedArray.GetInt(Resource.Styleable.PickerView_pvDisplaySize, 5);
					_halfDisplaySize = _displaySize/2;
					_blankStr = typedArray.GetString(Resource.Styleable.PickerView_pvBlankStr);
					if (_blankStr == null)
					{
						_blankStr = "-";
					}
				}
				finally
				{
					typedArray.Recycle();
				}
			}
			_paint = new Paint(PaintFlags.AntiAlias);
			_paint.TextSize = _textSize;
			_gestureDetector = new GestureDetectorCompat(_context, new PickerViewGestureListener(this));
			_scroller = new OverScroller(_context);
			_maxOverScrollSize = Math.Max(_halfDisplaySize, 2);

			MeasureCellWidth();

			Select(0, false);
		}

		private void MeasureCellWidth()
		{
			if (_selections == null || _selections.Count == 0)
			{
				return;
			}

			foreach (var aModel in _selections)
			{
				var tempCellWidth = _paint.MeasureText(aModel) + 2*_cellPaddingH;
				cellWidth = Math.Max(cellWidth, tempCellWidth);
			}
		}

		private int MeasureHeight()
		{
			return MeasureSpec.MakeMeasureSpec((int) (_cellHeight*_displaySize), MeasureSpecMode.Exactly);
		}

		private int MeasureWidth(int widthSpec)
		{
			var specMode = MeasureSpec.GetMode(widthSpec);
			var width = MeasureSpec.GetSize(widthSpec);

			// Under AtMost the width becomes the widest row plus padding. Otherwise the given size
			// is kept but widened to at least that.
			if (specMode == MeasureSpecMode.AtMost)
			{
				width = (int) cellWidth + PaddingLeft + PaddingRight;
			}
			else
			{
				width = (int) Math.Max(width, cellWidth + PaddingLeft + PaddingRight);
			}

			return MeasureSpec.MakeMeasureSpec(width, specMode);
		}

		private void RefreshSelectedIndex(int offset)
		{
			_lastSelectIndex = _selectIndex;
			// Reverses the row-position formula: offset / _cellHeight + half, rounded, then
			// clamped. With _cellHeight 50, half 2 and offset 30: 0.6 + 2 = 2.6, which rounds to
			// 3.
			_selectIndex = Math.Round(offset/_cellHeight + _halfDisplaySize);

			if (_selectIndex < 0)
			{
				_selectIndex = 0;
			}
			else if (_selectIndex > _size - 1)
			{
				_selectIndex = _size - 1;
			}

			Invalidate();

			// Raised only when the index changes, which can happen on many frames while dragging
			// or animating.
			if (Picked != null && _lastSelectIndex != _selectIndex)
			{
				Picked(this, new PickedEventArgs(_selectIndex));
			}
		}

		private void RefreshSelectedIndex()
		{
			RefreshSelectedIndex(ScrollY);
		}

		private void ScrollToY(int deltaY)
		{
			// The animation itself is driven by ComputeScroll after the view is invalidated.
			_scroller.StartScroll(0, ScrollY, 0, deltaY);
			Invalidate();
		}

		public class PickedEventArgs : EventArgs
		{
			public PickedEventArgs(int pickedIndex)
			{
				PickedIndex = pickedIndex;
			}

			public int PickedIndex { get; private set; }
		}

		#endregion

		private class PickerViewGestureListener : GestureDetector.SimpleOnGestureListener
		{
			private WheelView _wheelView;

			public PickerViewGestureListener(WheelView wheelView)
			{
				_wheelView = wheelView;
			}

			public override bool OnDown(MotionEvent e)
			{
				// A touch during an animation stops it and clears the flags so ComputeScroll won't
				// snap; the drag or tap then takes over.
				if (!_wheelView._scroller.IsFinished)
				{
					_wheelView._scroller.ForceFinished(true);
					_wheelView._fling = false;
					_wheelView._tapUp = false;
				}
				return true;
			}

			public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
			{
				// Fling range runs from row 0's position to one row past the last row's.
				// Over-scroll is _maxOverScrollSize / 1.5 rows, so 2 rows give about 1.33 rows.
				int minY = (int) (-_wheelView._halfDisplaySize*_wheelView._cellHeight);
				int maxY = (int) ((_wheelView._size - _wheelView._halfDisplaySize)*_wheelView._cellHeight);

				int overScrollY = (int) (_wheelView._maxOverScrollSize/1.5*_wheelView._cellHeight);

				_wheelView._fling = true;
				// Velocity is negated because an upward fling, which has negative velocity, must
				// increase ScrollY.
				_wheelView._scroller.Fling(0, _wheelView.ScrollY,
					0, (int) -velocityY,
					0, 0,
					minY, maxY,
					0, overScrollY);
				ViewCompat.PostInvalidateOnAnimation(_wheelView);

				return true;
			}

			public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
			{
				_wheelView._scroll = true;

				float offsetY;
				var scrollY = _wheelView.ScrollY;
				// Drag resistance: full speed within the list, quarter speed once past the first
				// or last row's position, and no movement once _maxOverScrollSize rows beyond it.
				if (scrollY < -(_wheelView._halfDisplaySize + _wheelView._maxOverScrollSize)*_wheelView._cellHeight)
				{
					offsetY = 0;
				}
				else if (scrollY < -_wheelView._halfDisplaySize*_wheelView._cellHeight)
				{
					offsetY = distanceY/4;
				}
				else if (scrollY > (_wheelView._size - _wheelView._halfDisplaySize + _wheelView._maxOverScrollSize)*_wheelView._cellHeight)
				{
					offsetY = 0;
				}
				else if (scrollY > (_wheelView._size - 1 - _wheelView._halfDisplaySize)*_wheelView._cellHeight)
				{
					offsetY = distanceY/4;
				}
				else
				{
					offsetY = distanceY;
				}

				_wheelView.ScrollBy(0, (int) offsetY);
				_wheelView.RefreshSelectedIndex();

				return true;
			}

			public override bool OnSingleTapUp(MotionEvent e)
			{
				_wheelView.PlaySoundEffect(SoundEffects.Click);
				_wheelView._tapUp = true;
				// Offset of the tapped row from the centre row: floor(y / _cellHeight) minus half.
				// With _cellHeight 50, half 2 and a tap at y 180, row 3 gives dy 50; dy is then
				// clamped so ScrollY stays between the first and last rows' positions.
				int dy = (int) ((int) (Math.Floor((double) (e.GetY()/_wheelView._cellHeight)) - _wheelView._halfDisplaySize)*_wheelView._cellHeight);
				var toY = (int) ((_wheelView._size - 1 - _wheelView._halfDisplaySize)*_wheelView._cellHeight) - _wheelView.ScrollY;
				var startY = (int) (-_wheelView._halfDisplaySize*_wheelView._cellHeight - _wheelView.ScrollY);

				dy = Math.Max(dy, startY);
				dy = Math.Min(dy, toY);
				_wheelView.ScrollToY(dy);

				return true;
			}
		}
	}

	public static class KeyboardExtensions
	{
		/// <summary>
		/// Compares against each Xamarin.Forms preset in turn; an unrecognised keyboard yields
		/// InputTypes.Null.
		/// </summary>
		public static InputTypes ToInputType(this Xamarin.Forms.Keyboard self)
		{
			var result = InputTypes.Null;

			if (self == Xamarin.Forms.Keyboard.Default)
				result = InputTypes.ClassText | InputTypes.TextVariationNormal;
			else if (self == Xamarin.Forms.Keyboard.Chat)
				result = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagNoSuggestions;
			else if (self == Xamarin.Forms.Keyboard.Email)
				result = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
			else if (self == Xamarin.Forms.Keyboard.Numeric)
				result = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
			else if (self == Xamarin.Forms.Keyboard.Telephone)
				result = InputTypes.ClassPhone;
			else if (self == Xamarin.Forms.Keyboard.Text)
				result = InputTypes.ClassText | InputTypes.TextFlagCapSentences;
			else if (self == Xamarin.Forms.Keyboard.Url)
				result = InputTypes.ClassText | InputTypes.TextVariationUri;
			else
				result = InputTypes.Null;

			return result;
		}
	}
}

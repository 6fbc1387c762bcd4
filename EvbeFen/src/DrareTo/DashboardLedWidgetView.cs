using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DrareTo
{
    /// <summary>
    /// Shows a name label above a round LED whose fill colour is picked from StateColors by the
    /// integer part of Value, and accepts only parameter index 0.
    /// </summary>
    class DashboardLedWidgetView : DashboardInstrumentSingleParamWidgetView
    {
        Color _normalTitleTextColor = Color.Black;
        Color _ledOffColor = Color.Black;
        Color[] _stateColors = new Color[0];

        Rect _nameLabelFrame;
        Rect _circleFrame;

        View _circleView;

        /// <summary>
        /// Colour used when Value is NaN or its integer part falls outside StateColors; with an
        /// empty array it falls back to LedOffColor.
        /// </summary>
        Color DefaultColor => StateColors.Length == 0 ? LedOffColor : StateColors[0];

        public TextView NameLabel { get; private set; }

        /// <summary>
        /// Sets the title colour from a file's colour string; left empty it keeps the current one.
        /// </summary>
        public EvbeFen.XmlFiles.XmlDashboardLedInstrumentColors Colors {
            set {
                NormalTitleTextColor = HexColorConverter.FromHex(value.NormalTitleText, NormalTitleTextColor);
            }
        }

        public Color NormalTitleTextColor {
            get => _normalTitleTextColor;
            set => SetAndRun(ref _normalTitleTextColor, value, OnColorsChanged);
        }

        public Color LedOffColor {
            get => _ledOffColor;
            set => SetAndRun(ref _ledOffColor, value, OnColorsChanged);
        }

        public Color[] StateColors {
            get => _stateColors;
            set {
                // Null is rejected so that DefaultColor and the index check can read Length, and
                // the circle is recoloured at once against the current Value.
                _stateColors = value ?? throw new ArgumentNullException();
                UpdateCircleColor();
            }
        }

        public DashboardLedWidgetView(Context context) : base(context)
        {
            Initialize();
        }

        public DashboardLedWidgetView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public DashboardLedWidgetView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            NameLabel = new TextView(Context) {
                Gravity = GravityFlags.Center,
            };
            // The label starts in the current title colour, and later changes reach it through
            // OnColorsChanged.
            NameLabel.SetTextColor(NormalTitleTextColor);
            NameLabel.SetMaxLines(1);

            // UpdateCircleColor recolours this oval drawable's Paint, so the background must stay
            // a ShapeDrawable.
            _circleView = new View(Context) {
                Background = new ShapeDrawable(new OvalShape()),
            };

            AddView(NameLabel);
            AddView(_circleView);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            var length = Math.Min(w, h);
            // Text size is 12% of the shorter side: for a 200×100 px view, 100 × 0.15 × 0.8 = 12
            // px, which fits inside the label band of 15% of the height.
            NameLabel.SetTextSize(ComplexUnitType.Px, length * 0.15f * 0.8f);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            var width = MeasuredWidth;
            var height = MeasuredHeight;


            // The frames are computed here and only applied in OnLayout, so layout relies on
            // measure having run first.
            var nameLabelTop = (int)(height * 0.1f);
            var nameLabelHeight = (int)(height * 0.15f);

            // For a 200×100 view, the diameter is min(50, 160) = 50 and the margins are (200−50)/2
            // = 75 and (100−50)/2 = 25, so the circle is centred in both directions.
            var circleDiameter = Math.Min((int)(height * 0.5f), (int)(width * 0.8f));
            var circleHorizontalMargin = (width - circleDiameter) / 2;
            var circleVerticalMargin = (height - circleDiameter) / 2;

            MeasureChildWithExactSize(NameLabel, width, nameLabelHeight);
            MeasureChildWithExactSize(_circleView, circleDiameter, circleDiameter);

            _nameLabelFrame = new Rect(0, nameLabelTop, width, nameLabelTop + nameLabelHeight);
            _circleFrame = new Rect(circleHorizontalMargin, circleVerticalMargin, circleHorizontalMargin + circleDiameter, circleVerticalMargin + circleDiameter);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Children are placed using the frames from the last OnMeasure, and the l, t, r, b
            // arguments are not used.
            LayoutChild(NameLabel, _nameLabelFrame);
            LayoutChild(_circleView, _circleFrame);
        }

        public override void UpdateValue(int logParamIndex, Measurement logParamValue, TimeSpan time)
        {
            // This widget takes a single parameter, so any index other than 0 is rejected.
            if (logParamIndex != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(logParamIndex));
            }

            if (logParamValue == null)
            {
                throw new ArgumentNullException(nameof(logParamValue));
            }

            Value = logParamValue.Value;
        }

        void UpdateCircleColor()
        {
            Color color = DefaultColor;
            if (!Single.IsNaN(Value))
            {
                // The cast truncates toward zero, so 2.7 selects StateColors[2] and −0.5 becomes 0
                // and picks the first colour, while indices outside the array keep DefaultColor.
                int index = (int)Value;
                if (index >= 0 && index < StateColors.Length)
                {
                    color = StateColors[index];
                }
            }

            var circleDrawable = (ShapeDrawable)_circleView.Background;
            circleDrawable.Paint.Color = color;
            // InvalidateSelf makes the drawable redraw with the new paint colour.
            circleDrawable.InvalidateSelf();
        }

        public override void ClearValues()
        {
            // NaN marks that there is no value, and UpdateCircleColor shows it as DefaultColor.
            Value = Single.NaN;
        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            // Base handling runs first, then the LED colour is brought in line with the new value.
            UpdateCircleColor();
        }

        void OnColorsChanged()
        {
            // Only the label colour is refreshed here; the circle colour is changed by
            // UpdateCircleColor alone.
            NameLabel.SetTextColor(NormalTitleTextColor);
        }
    }
}

/*
 * Describes one grid track: its requested length (pixel, auto, or star with a weight), optional
 * minimum and maximum, and the sizes worked out during layout. Setting Length is validated, and
 * the changed callback then copies Length.Value into Value. Initialize seeds DesiredLength from
 * Value for pixel tracks and from zero for the rest. DesiredLength clamps new values into
 * MinLength..MaxLength, where positive infinity means no bound. Assigning Range stores the
 * laid-out span and publishes its length through the read-only ActualLength.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    using System;
    using Zenrovik.UModeler.UI.Data;
    using UnityEngine;

    public sealed class GridElement : UIElement
    {
        public static readonly UIElementProperty LengthProperty = UIElementProperty.Register<GridElement, GridLength>(nameof(Length), new FrameworkElementPropertySettings<GridElement, GridLength>(FrameworkElementPropertyFlags.Layout)
        {
            ChangedCallback = LengthPropertyChangedCallback,
            ValidateCallback = LengthPropertyValidateCallback,
        });

        /// <summary>
        /// The key is private, so only this class can write ActualLength; everyone else reads it
        /// through ActualLengthProperty.
        /// </summary>
        private static readonly UIElementPropertyKey ActualLengthPropertyKey = UIElementProperty.RegisterReadOnly<GridElement, float>(nameof(ActualLength));

        public static readonly UIElementProperty ActualLengthProperty = ActualLengthPropertyKey.Property;

        /// <summary>
        /// Both bounds default to positive infinity, which the DesiredLength setter treats as no
        /// limit.
        /// </summary>
        public static readonly UIElementProperty MinLengthProperty = UIElementProperty.Register<GridElement, float>(nameof(MinLength), float.PositiveInfinity, FrameworkElementPropertyFlags.Layout);

        public static readonly UIElementProperty MaxLengthProperty = UIElementProperty.Register<GridElement, float>(nameof(MaxLength), float.PositiveInfinity, FrameworkElementPropertyFlags.Layout);

        private float desiredLength;
        private RangeFloat range;

        public GridElement()
        {
        }

        /// <summary>
        /// Registers a pixel length directly with SetFinalValue.
        /// </summary>
        public GridElement(float value)
        {
            // A value of zero or less becomes Mathf.Epsilon, so GridElement(-5) produces a pixel
            // length of the smallest positive float.
            value = value <= 0.0f ? Mathf.Epsilon : value;
            this.SetFinalValue(LengthProperty, new GridLength { Type = GridLengthType.Pixel, Value = value });
        }

        public GridElement(GridLengthType lengthType, float value)
        {
            // The same raise also keeps a Star length built with 0 from being rejected by
            // LengthPropertyValidateCallback, which requires star values above zero.
            value = value <= 0.0f ? Mathf.Epsilon : value;
            this.SetFinalValue(LengthProperty, new GridLength { Type = lengthType, Value = value });
        }

        public GridElement(GridLengthType lengthType)
        {
            // Pixel and Auto keep the default Value, Star gets a weight of 1, and any other type
            // leaves Length unset.
            switch (lengthType)
            {
                case GridLengthType.Pixel:
                case GridLengthType.Auto:
                {
                    this.SetFinalValue(LengthProperty, new GridLength { Type = lengthType });
                    break;
                }
                case GridLengthType.Star:
                {
                    this.SetFinalValue(LengthProperty, new GridLength { Type = lengthType, Value = 1 });
                    break;
                }
            }
        }

        public GridLengthType Type
        {
            get { return this.Length.Type; }
        }

        public float Value { get; internal set; }

        public GridLength Length
        {
            get { return (GridLength)this.GetValue(LengthProperty); }
            set { this.SetValue(LengthProperty, value); }
        }

        public float ActualLength
        {
            get { return (float)this.GetValue(ActualLengthProperty); }
            internal set { this.SetValue(ActualLengthPropertyKey, value); }
        }

        public float MinLength
        {
            get { return (float)this.GetValue(MinLengthProperty); }
            set { this.SetValue(MinLengthProperty, value); }
        }

        public float MaxLength
        {
            get { return (float)this.GetValue(MaxLengthProperty); }
            set { this.SetValue(MaxLengthProperty, value); }
        }

        public float DesiredLength
        {
            get { return this.desiredLength; }
            internal set
            {
                // Clamping runs only when the incoming value differs from the stored one. The
                // minimum is applied before the maximum. Example: with MinLength 10 and MaxLength
                // 50, setting 80 stores 50 and setting 5 stores 10; if MinLength exceeded
                // MaxLength, MaxLength would win.
                if (this.desiredLength != value)
                {
                    this.desiredLength = value;

                    if (!float.IsPositiveInfinity(this.MinLength))
                    {
                        this.desiredLength = Math.Max(this.desiredLength, this.MinLength);
                    }

                    if (!float.IsPositiveInfinity(this.MaxLength))
                    {
                        this.desiredLength = Math.Min(this.desiredLength, this.MaxLength);
                    }
                }
            }
        }

        /// <summary>
        /// Pixel tracks start at their fixed Value; auto and star tracks start at 0.
        /// </summary>
        internal void Initialize()
        {
            this.DesiredLength = this.Type == GridLengthType.Pixel ? this.Value : 0;
        }

        internal RangeFloat Range
        {
            get { return this.range; }
            set
            {
                // ActualLength always follows the assigned range. For example, a range starting at
                // 100 with length 40 gives ActualLength 40.
                this.range = value;
                this.ActualLength = value.Length;
            }
        }

        private static void LengthPropertyValidateCallback(GridElement gridElement, GridLength value)
        {
            // Pixel allows zero but not negatives, Star requires a value above zero, and Auto is
            // not checked.
            switch (value.Type)
            {
                case GridLengthType.Pixel:
                {
                    if (value.Value < 0)
                    {
                        throw new ArgumentOutOfRangeException("value", "'GridLength.Value' must be greater than or equal to zero.");
                    }
                    break;
                }
                case GridLengthType.Star:
                {
                    if (value.Value <= 0)
                    {
                        throw new ArgumentOutOfRangeException("value", "'GridLength.Value' must be greater than zero");
                    }
                    break;
                }
            }
        }

        private static void LengthPropertyChangedCallback(GridElement gridElement, GridLength oldValue, GridLength newValue)
        {
            gridElement.Value = newValue.Value;
        }
    }
}

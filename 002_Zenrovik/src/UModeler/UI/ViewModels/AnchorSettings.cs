/*
 * Settings naming a target element, an Anchor value and a target Anchor, plus horizontal and
 * vertical offsets; the class only stores them.
 */
using Zenrovik.UModeler.UI;
using Zenrovik.UModeler.UI.Views;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public sealed class AnchorSettings
    {
        #region Static Properties.

        /// <summary>
        /// A single shared mutable instance, so changing its properties affects every caller that
        /// uses Default.
        /// </summary>
        public static AnchorSettings Default { get; } = new AnchorSettings();
        #endregion Static Properties.

        #region Public Properties.

        /// <summary>
        /// Defaults to LeftBottom, while Anchor keeps the enum's default value, Target starts null
        /// and both offsets start at 0.
        /// </summary>
        public Anchor TargetAnchor { get; set; } = Anchor.LeftBottom;
        #endregion Public Properties.

        #region Constructors.
        public AnchorSettings() { }

        public AnchorSettings(FrameworkElement frameworkElement)
        {
            this.Target = frameworkElement;
        }
        #endregion Constructors.

        #region Read-Write Properties.

        public FrameworkElement Target { get; set; }

        public float HorizontalOffset { get; set; }

        public float VerticalOffset { get; set; }

        public Anchor Anchor { get; set; }
        #endregion Read-Write Properties.
    }
}

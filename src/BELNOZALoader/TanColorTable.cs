/*
 * Supplies the colours a ToolStripProfessionalRenderer paints menus with, overriding only
 * menu-related entries of ProfessionalColorTable; every colour not overridden keeps the base
 * table's value. It takes effect once a renderer is built on it, as the tests find on the main
 * window's menu strip.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BELNOZALoader {
    /// <summary>
    /// Tan colours for the menu strip and its drop-downs.
    /// </summary>
    class TanColorTable : ProfessionalColorTable {
        /// <summary>
        /// Gradients run from a pale tan to Color.Tan; selected and pressed items shade through
        /// Wheat, BurlyWood and Tan, framed in Peru.
        /// </summary>
        public override Color MenuStripGradientBegin { get { return Color.FromArgb(246, 240, 222); } }
        public override Color MenuStripGradientEnd { get { return Color.Tan; } }
        public override Color ToolStripDropDownBackground { get { return Color.FromArgb(253, 250, 243); } }
        public override Color ImageMarginGradientBegin { get { return Color.FromArgb(246, 240, 222); } }
        public override Color ImageMarginGradientMiddle { get { return Color.FromArgb(236, 225, 196); } }
        public override Color ImageMarginGradientEnd { get { return Color.Tan; } }
        public override Color MenuItemSelected { get { return Color.Wheat; } }
        public override Color MenuItemBorder { get { return Color.Peru; } }
        public override Color MenuBorder { get { return Color.Peru; } }
        public override Color MenuItemSelectedGradientBegin { get { return Color.Wheat; } }
        public override Color MenuItemSelectedGradientEnd { get { return Color.BurlyWood; } }
        public override Color MenuItemPressedGradientBegin { get { return Color.BurlyWood; } }
        public override Color MenuItemPressedGradientEnd { get { return Color.Tan; } }
    }
}

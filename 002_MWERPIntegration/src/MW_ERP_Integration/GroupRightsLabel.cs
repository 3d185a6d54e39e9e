/*
 * Builds a horizontal panel holding an optional circle and then the id text, and sets it as the
 * label's content. Only the constructor builds this panel. The label does not watch its rights
 * object, so its look changes only when ResetBoldText or UpdateIcon runs, and both run once at
 * construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MW_ERP_Integration
{
    /// <summary>
    /// One entry of AdminTool_DBWarm's group or user list: the id, in bold while its rights have
    /// unsaved changes, and for a user a round mark that is filled while the user uses group rights.
    /// </summary>
    internal class GroupRightsLabel : Label
    {
        private readonly TextBlock txtId = new TextBlock();
        /// <summary>
        /// Stays null for any entry that is not a user, so UpdateIcon's null check gives group
        /// entries no mark and no tooltip.
        /// </summary>
        private readonly Ellipse groupMark = null;

        internal DBWarmRights MyDBWarmRights { get; }

        internal GroupRightsLabel(DBWarmRights rights)
        {
            MyDBWarmRights = rights;
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            if (rights.MyType == DBWarmRights.RightTypes.User)
            {
                // The stroke is always drawn, so a user who does not use group rights still shows
                // an empty 9x9 ring with a 6-unit gap before the id.
                groupMark = new Ellipse() { Width = 9, Height = 9, Stroke = Brushes.SteelBlue, StrokeThickness = 1.5, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
                panel.Children.Add(groupMark);
            }
            panel.Children.Add(txtId);
            Content = panel;
            ResetBoldText();
            UpdateIcon();
        }

        internal void ResetBoldText()
        {
            // The text is set again as well as the weight, so a changed MyId shows on the next
            // call.
            txtId.Text = MyDBWarmRights.MyId;
            txtId.FontWeight = MyDBWarmRights.ThisChanged ? FontWeights.Bold : FontWeights.Normal;
        }

        internal void UpdateIcon()
        {
            if (groupMark != null)
            {
                if (MyDBWarmRights.UseGroupRights)
                {
                    groupMark.Fill = Brushes.SteelBlue;
                    // Example: with group ENG and an unchanged translation, the tooltip reads "Use
                    // Group Rights (ENG)".
                    ToolTip = ApplicationShared.MyLocalizer.TranslateThis("Use Group Rights") + " (" + MyDBWarmRights.MyGroup + ")";
                }
                else
                {
                    groupMark.Fill = Brushes.Transparent;
                    ToolTip = null;
                }
            }
        }
    }
}

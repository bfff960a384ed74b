/*
 * Avalonia user control whose constructor builds its layout from the paired markup.
 */
using Avalonia.Controls;

namespace CrossLangDevStudio.Views
{
    public partial class ProjectConfigurationView : UserControl
    {
        public ProjectConfigurationView()
        {
            // Without this call, the control would show none of its markup content.
            InitializeComponent();
        }
    }
}

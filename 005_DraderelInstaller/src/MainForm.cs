using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking2010.Views.WindowsUI;
using Draderel.Common.Logging;
using Draderel.Installer.ViewModels;
using Draderel.Installer.Views;

namespace Draderel.Installer
{
    /// <summary>
    /// The setup window: shows the wizard pages one after the other (database server, database,
    /// then finish) and passes itself to each page as its wizard. A page moves on by calling
    /// PageCompleted.
    /// </summary>
    public class MainForm : Form, IWizardViewModel
    {
        private readonly List<Control> pages = new List<Control>();
        private readonly List<IWizardPageViewModel> pageViewModels = new List<IWizardPageViewModel>();
        private int index = -1;

        /// <summary>
        /// checkResources is false when started with "noressourcescheck"; the wizard's pages have
        /// no resource check, so it is only logged.
        /// </summary>
        public MainForm(bool checkResources)
        {
            Log.Info("Resource check: {0}", checkResources);
            Text = "unicorn 2 Setup";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(860, 400);

            pages.Add(new ucDatabaseServerPage());
            pageViewModels.Add(new DatabaseServerPageViewModel());
            pages.Add(new ucDatabaseInitPage());
            pageViewModels.Add(new DatabaseInitPageViewModel());
            pages.Add(new ucFinishPage());
            pageViewModels.Add(new FinishPageViewModel());
            ShowPage(0);
        }

        public IWizardPageViewModel CurrentPage
        {
            get { return pageViewModels[index]; }
        }

        public void PageCompleted()
        {
            Next();
        }

        public bool CanPrev()
        {
            return index > 0 && pageViewModels[index - 1].CanReturn;
        }

        public void Prev()
        {
            if (CanPrev())
            {
                ShowPage(index - 1);
            }
        }

        public bool CanNext()
        {
            return HasNextPage() && CurrentPage.IsComplete;
        }

        public bool ShowNext()
        {
            return HasNextPage();
        }

        public void Next()
        {
            if (CanNext())
            {
                ShowPage(index + 1);
            }
        }

        public bool HasNextPage()
        {
            return index < pages.Count - 1;
        }

        public bool CanClose()
        {
            return true;
        }

        public void Close(bool isClosing)
        {
            if (!isClosing)
            {
                Close();
            }
        }

        private void ShowPage(int newIndex)
        {
            if (index >= 0)
            {
                ((ISupportNavigation) pages[index]).OnNavigatedFrom(new NavigationArgs(this));
                Controls.Remove(pages[index]);
            }
            index = newIndex;
            // The window takes the size of the page, as the page has scaled itself to the font.
            ClientSize = pages[index].Size;
            pages[index].Dock = DockStyle.Fill;
            Controls.Add(pages[index]);
            ((ISupportNavigation) pages[index]).OnNavigatedTo(new NavigationArgs(this));
            Log.Info("Showing wizard page {0}", pages[index].Name);
        }

        private class NavigationArgs : INavigationArgs
        {
            public NavigationArgs(object parameter)
            {
                Parameter = parameter;
            }

            public object Parameter { get; private set; }
        }

        /// <summary>
        /// The database server page is complete once an instance and an sa password are typed.
        /// </summary>
        private class DatabaseServerPageViewModel : IWizardPageViewModel
        {
            public bool IsComplete
            {
                get { return !string.IsNullOrEmpty(Settings.TempDBHost) && !string.IsNullOrEmpty(Settings.TempDBSaPass); }
            }

            public bool CanReturn
            {
                get { return true; }
            }
        }

        /// <summary>
        /// The finish page is complete as soon as it shows.
        /// </summary>
        private class FinishPageViewModel : IWizardPageViewModel
        {
            public bool IsComplete
            {
                get { return true; }
            }

            public bool CanReturn
            {
                get { return false; }
            }
        }
    }
}

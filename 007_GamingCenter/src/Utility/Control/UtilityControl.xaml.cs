/*
 * Manages the panel of user-chosen utility shortcuts: up to nine IconControls followed by the add
 * tile. The list is loaded from UtilitySetting at construction. Every add or removal edits the
 * list, rebuilds the panel from it, and saves the paths back in list order. The add tile is shown
 * only while fewer than nine icons exist.
 */
using GamingCenter.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GamingCenter.Utility.Control
{
    /// <summary>
    /// UtilityControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UtilityControl : UserControl, IControl
    {
        private List<IconControl> IconControlList = new List<IconControl>();
        private AddControl AddCtrl;

        /// <summary>
        /// At nine icons the add tile disappears and OnAdded ignores further paths.
        /// </summary>
        private const int MAX_ICON_COUNT = 9;

        public UtilityControl()
        {
            InitializeComponent();

            UpdateUI_Init();
        }

        #region Private Method
        private void UpdateUI_Init()
        {
            AddCtrl = new AddControl();
            AddCtrl.OnAdded += OnAdded;

            LoadSetting();

            UpdateUI_Content();
        }

        private void UpdateUI_Content()
        {
            // The panel is rebuilt from scratch each time, so IconControlList alone decides the
            // order.
            if (this.UtilityContentPanel.Children.Count > 0)
                this.UtilityContentPanel.Children.Clear();

            foreach (var elem in IconControlList)
            {
                this.UtilityContentPanel.Children.Add(elem);
            }

            if (AddCtrl != null && IconControlList.Count < MAX_ICON_COUNT)
                this.UtilityContentPanel.Children.Add(AddCtrl);
        }

        private void LoadSetting()
        {
            if (IconControlList.Count > 0)
                IconControlList.Clear();

            // A null result leaves the list empty. Paths are not checked, so duplicates or missing
            // files still get a control.
            List<string> filelist = UtilitySetting.Load();
            if (filelist == null)
                return;

            foreach (var filepath in filelist)
            {
                IconControlList.Add(newIconControl(filepath));
            }
        }

        private void SaveSetting()
        {
            List<string> filelist = new List<string>();

            foreach (var elem in IconControlList)
            {
                filelist.Add(elem.FilePath);
            }
            UtilitySetting.Save(filelist);
        }

        #region Event
        private IconControl newIconControl(string filepath)
        {
            IconControl ctrl = new IconControl(filepath);
            ctrl.OnClose += OnDeleteRequest;
            return ctrl;
        }


        private void OnAdded(string filepath)
        {
            // Duplicates are allowed; only the count limit is checked.
            if (IconControlList.Count >= MAX_ICON_COUNT)
                return;

            IconControlList.Add(newIconControl(filepath));

            UpdateUI_Content();

            SaveSetting();
        }

        private void OnDeleteRequest(IconControl deleteTarget)
        {
            // Removes by reference, so only the clicked control goes, even if another one shows
            // the same path.
            IconControlList.Remove(deleteTarget);

            UpdateUI_Content();

            SaveSetting();
        }
        #endregion

        #endregion

        #region IControl
        public void Select()
        {

        }

        public void Unselect()
        {

        }

        public void Close()
        {

        }
        #endregion
    }
}

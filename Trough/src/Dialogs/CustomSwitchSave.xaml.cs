/*
 * Edits one CustomSwitchModel in a dialog. The constructor fills the com list from ComData and
 * wires the buttons. The caller then passes a model through SetData before Save is clicked,
 * because the save handler writes its inputs straight into mData. Saving copies four inputs into
 * that same model object, adds it when Id is 0 or edits it otherwise, raises DataChanged and
 * closes. A parse or storage error is shown in a message box and leaves the dialog open.
 */
using FtData;
using FtData.Models;
using System;
using System.Windows;

namespace Trough.Dialogs
{
    /// <summary>
    /// CustomSwitchSave.xaml 的交互逻辑
    /// </summary>
    public partial class CustomSwitchSave : Window
    {

        private CustomSwitchModel mData;

        public event Action DataChanged;

        public CustomSwitchSave()
        {
            InitializeComponent();

            vTop.MouseLeftButtonDown += (w, t) =>
            {
                this.DragMove();
            };

            vClose.Click += (w, t) =>
            {
                this.Close();
            };

            // 设置输入
            vAddr.SetConfig(1, 247, 0);
            vNum.SetConfig(1, 99, 0);

            vSave.Click += (w, t) =>
            {
                try
                {
                    // SelectedValue is the chosen item's Id because loadComList sets
                    // SelectedValuePath to "Id". With no com entries it is null, so ToString
                    // throws and the catch below reports it.
                    mData.ComId = int.Parse(vComId.SelectedValue.ToString());
                    mData.Addr = int.Parse(vAddr.Content.ToString());
                    mData.Num = int.Parse(vNum.Content.ToString());
                    mData.Name = vName.Text;

                    // Id 0 marks a model that is not stored yet: a model with Id 0 goes to ToAdd,
                    // and one with Id 5 goes to ToEdit.
                    if (mData.Id == 0)
                    {
                        CustomSwitchData.ToAdd(mData);
                    }
                    else
                    {
                        CustomSwitchData.ToEdit(mData);
                    }

                    // Raised only after the add or edit returned without throwing, and before the
                    // window closes.
                    if (DataChanged != null)
                    {
                        DataChanged();
                    }

                    this.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("保存失败：" + ex.Message);
                }
            };

            // Runs after InitializeComponent so vComId exists; SetData depends on this list
            // already being filled when it looks for the matching entry.
            loadComList();
        }

        /// <summary>
        /// 数据
        /// </summary>
        private void loadComList()
        {
            // Each item is an anonymous object whose Id comes from a com record and whose label is
            // built from its No. The DisplayMemberPath and SelectedValuePath below point at these
            // two properties.
            var list = ComData.GetList(0);
            vComId.Items.Clear();

            foreach (var item in list)
            {
                vComId.Items.Add(new { Id = item.Id, Name = string.Format("通讯{0}", item.No) });
            }

            vComId.DisplayMemberPath = "Name";
            vComId.SelectedValuePath = "Id";

            if (vComId.Items.Count > 0)
            {
                // Defaults to the first entry so a new switch still gets a ComId when SetData
                // selects none.
                vComId.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="model"></param>
        public void SetData(CustomSwitchModel model)
        {
            mData = model;

            if (mData.Id > 0)
            {
                vTitle.Content = "编辑开关";
            }

            // A ComId of 0 or below keeps the default first entry. Otherwise the list is scanned
            // for a matching Id, and if none matches, the earlier selection stays.
            if (mData.ComId > 0)
            {
                for (int i = 0; i < vComId.Items.Count; i++)
                {
                    // dynamic is used because the items are anonymous objects created in
                    // loadComList.
                    dynamic item = vComId.Items[i];
                    if (item.Id == mData.ComId)
                    {
                        vComId.SelectedIndex = i;
                        break;
                    }
                }
            }

            vAddr.Content = mData.Addr.ToString();
            vNum.Content = mData.Num.ToString();
            vName.Text = mData.Name;
        }
    }
}

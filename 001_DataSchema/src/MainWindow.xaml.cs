/*
 * Drives a window that loads tables through a configured connection, shows a table's CName, Remark
 * and fields, and saves edits back or writes tables to files. Connection settings sit in one
 * AppConfig that is read from application settings on load, bound two-way to text boxes, applied
 * to SqlHelper and Table before tables load, and written back on close. Selecting a table sets
 * currentT and fills the field grid, and selecting a field shows its file copy. The filter box
 * narrows tables by name prefix, and the same prefix picks the tables written to files or exported
 * to the clipboard.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using common;

namespace DataSchema
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 当前表
        /// </summary>
        Table currentT;

        /// <summary>
        /// 当前字段
        /// </summary>
        Field currentF;

        /// <summary>
        /// Set in Window_Loaded and shared by the bound text boxes, SetConfig and
        /// SaveConfigSetting; it is null before the window loads.
        /// </summary>
        AppConfig Config;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Puts Config's values into a SQL Server connection string for SqlHelper and hands the
        /// path to Table; this must run before Table.Reset so tables load from the current
        /// settings.
        /// </summary>
        public void SetConfig()
        {
            string strCon = "server={0};uid={1};pwd={2};database={3};Connect Timeout=100;";
            AppConfig conf = Config;
            SqlHelper.SetConnString(string.Format(strCon, conf.server, conf.uid, conf.password, conf.database));
            Table.TableFilePath = conf.path;
        }

        /// <summary>
        /// Returns a new object each call, so edits in the bound boxes change only this copy until
        /// SaveConfigSetting writes it back.
        /// </summary>
        public AppConfig GetConfigSetting()
        {
            return new AppConfig() { 
                database = Properties.Settings.Default.DbName,
                server = Properties.Settings.Default.DbServer,
                uid = Properties.Settings.Default.DbUid,
                password = Properties.Settings.Default.DbPassword,
                path = Properties.Settings.Default.TableFilePath
            };
        }

        /// <summary>
        /// Copies Config into the application settings and persists them; it needs Window_Loaded to
        /// have set Config.
        /// </summary>
        public void SaveConfigSetting()
        {
            AppConfig conf = Config;
            Properties.Settings.Default.DbName = conf.database;
            Properties.Settings.Default.DbServer = conf.server;
            Properties.Settings.Default.DbUid = conf.uid;
            Properties.Settings.Default.DbPassword = conf.password;
            Properties.Settings.Default.TableFilePath = conf.path;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Keeps tables whose name starts with headstring, ignoring case; an empty string matches
        /// every table because IndexOf("") is 0. Example: "us" keeps "Users" and "USER_ROLE" but
        /// not "AppUser".
        /// </summary>
        private void Filer(string headstring)
        {
            var s = headstring.ToLower();
            var models = Table.AllTables.FindAll(p => p.Name.ToLower().IndexOf(s) == 0);

            listTable.ItemsSource = models;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Config must exist before the boxes below get it as DataContext; TextBox.Text binds
            // two-way by default, so typing updates this object.
            Config = GetConfigSetting();

            //设置绑定       
            txtDBAddress.SetBinding(TextBox.TextProperty, "server");
            txtDBName.SetBinding(TextBox.TextProperty, "database");
            txtDBPassword.SetBinding(TextBox.TextProperty, "password");
            txtDBUser.SetBinding(TextBox.TextProperty, "uid");
            txtFilePath.SetBinding(TextBox.TextProperty, "path");
        
            //数据源设置
            txtDBAddress.DataContext = Config;
            txtDBName.DataContext = Config;
            txtDBPassword.DataContext = Config;
            txtDBUser.DataContext = Config;
            txtFilePath.DataContext = Config;

            // These boxes get their DataContext only when a table is selected, so they stay empty
            // until then.
            txtTableCName.SetBinding(TextBox.TextProperty, "CName");
            txtTableName.SetBinding(TextBox.TextProperty, "Name");
            txtTableRemark.SetBinding(TextBox.TextProperty, "Remark");
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SaveConfigSetting();
        }
        /// <summary>
        /// When nothing is selected, currentT and the grid keep the previous table, but the field
        /// file boxes are still cleared.
        /// </summary>
        private void listTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listTable.SelectedValue != null)
            {
                txtTableCName.DataContext = listTable.SelectedValue;
                txtTableName.DataContext = listTable.SelectedValue;
                txtTableRemark.DataContext = listTable.SelectedValue;

                currentT = listTable.SelectedValue as Table;
                textFileCName.Text = "-";
                textFileRemark.Text = "-";

                // Each marker shows the fileTable value only where it differs from the table's own
                // value, otherwise "-"; with no fileTable both stay "-".
                if (currentT.fileTable != null)
                {
                    //标记
                    if (currentT.fileTable.CName != currentT.CName)
                    {
                        textFileCName.Text = currentT.fileTable.CName;
                    }
                    if (currentT.fileTable.Remark != currentT.Remark)
                    {
                        textFileRemark.Text = currentT.fileTable.Remark;
                    }
                }

                gridField.ItemsSource = currentT.Fields;
            }
            clearFileValue();
        }
        private void clearFileValue()
        {
            txtFieldCNameFile.Text = "";
            txtLengthFile.Text = "";
            txtDigLengthFile.Text = "";
            checkIsNullableFile.IsChecked = false;
            checkIsIdFile.IsChecked = false;
        }

        /// <summary>
        /// Refilters the table list on every text change.
        /// </summary>
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            Filer(textBox1.Text.Trim());
        }

        //保存表信息
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (currentT != null)
            {
                // Trimmed text is written into currentT before saving; on failure the message is
                // shown and the success box is skipped.
                currentT.CName = txtTableCName.Text.Trim();
                currentT.Remark = txtTableRemark.Text.Trim();

                try
                {
                    currentT.SaveTableInfo();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }

                MessageBox.Show("更新完成");
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            if (currentT != null)
            {
                // Saves every field row in the grid, not only the selected or edited ones. A field
                // whose description cannot be written stops the rest, and its error is shown.
                foreach (var item in gridField.Items)
                {
                    var f = item as Field;
                    if (f != null)
                    {
                        try
                        {
                            currentT.SaveFieldInfo(f);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }

                }
                MessageBox.Show("更新完成");
            }
        }
       

        private void btnSaveFile_Click(object sender, RoutedEventArgs e)
        {
            if (currentT != null)
            {
                currentT.Save2File();
                MessageBox.Show("保存成功");
            }
        }

        /// <summary>
        /// Order matters: SetConfig gives SqlHelper and Table their connection and path,
        /// Table.Reset reloads the tables, and Filer("") lists all of them regardless of the filter
        /// box. Any exception is shown as a message.
        /// </summary>
        private void btnGetAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetConfig();//必须先初始化
                Table.Reset();//再初始化
                Filer("");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// currentF keeps the last field when the grid selection clears.
        /// </summary>
        private void gridField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var f = gridField.SelectedItem as Field;
            if (f != null)
            {
                currentF = f;

                // Fields with no file entry leave the file boxes empty.
                clearFileValue();
                // The file values come from fileField, which is read only when IsExitFile is set.
                if (f.IsExitFile)
                {
                    txtFieldCNameFile.Text = f.fileField.CName;

                    txtLengthFile.Text = f.fileField.Length.ToString();
                    txtDigLengthFile.Text = f.fileField.DigLength.ToString();
                    if (f.fileField.IsNullable) checkIsNullableFile.IsChecked = true;
                    else checkIsNullableFile.IsChecked = false;
                    if (f.fileField.IsId) checkIsIdFile.IsChecked = true;
                    else checkIsIdFile.IsChecked = false;
                }
            }
        }  

        /// <summary>
        /// Writes to file every table whose name starts with the filter text, first filling an
        /// empty CName with the table name, which also changes the table in memory.
        /// </summary>
        private void button4_Click(object sender, RoutedEventArgs e)
        {
            var head = textBox1.Text.Trim().ToLower();
            var models = Table.AllTables.FindAll(s => s.Name.ToLower().IndexOf(head) == 0);
            foreach (var item in models)
            {
                if (item.CName == "") item.CName = item.Name;
                item.Save2File();
            }
        }

        /// <summary>
        /// Builds a tab-separated data dictionary for tables matching the filter prefix and puts it
        /// on the clipboard.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            var head = textBox1.Text.Trim().ToLower();
            var models = Table.AllTables.FindAll(s => s.Name.ToLower().IndexOf(head) == 0);
            // The header starts with a tab, like each field row, so field columns line up under it
            // while table rows start one column left.
            StringBuilder sb = new StringBuilder("\t字段名\t类型\t长度\t小数位数\t说明\t备注");
            sb.AppendLine();
            foreach (var item in models)
            {
                // CName is left blank when it equals Name, so only real descriptions appear.
                sb.Append(string.Format("{0}\t{1}\t{2}", item.Name, (item.Name==item.CName?"":item.CName), item.Remark));
                sb.AppendLine();
                foreach (var field in item.Fields)
                {
                    // A DigLength of 0 is written as an empty cell. Example: Length 18 with
                    // DigLength 2 gives "18\t2", while Length 50 with DigLength 0 gives "50\t".
                    sb.Append(string.Format("\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}", field.Name, field.SqlType, field.Length,field.DigLength == 0 ? "" : field.DigLength.ToString() , field.CName, field.Remark));
                    sb.AppendLine();
                }
            }
            Clipboard.SetText(sb.ToString());
            MessageBox.Show("已拷贝数据字典到剪贴板");
        }
    }
}

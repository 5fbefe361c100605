/*
 * Drives a WPF window for comparing database tables with their saved file copies and for editing
 * their descriptions. Window_Loaded passes the connection string and file folder from settings to
 * SqlHelper and Table. The filter box then lists matching tables from Table.AllTables; picking a
 * table fills the field list and grid, and picking a field fills the database-side and file-side
 * detail boxes. currentT and currentF hold the selection the buttons act on. The buttons write
 * descriptions to the database, save table files, or drop the cached table list so it is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using common;

namespace WpfApplication1
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Table last picked in listTable; null until then, and button1, button2 and btnSaveFile do
        /// nothing while it is null.
        /// </summary>
        Table currentT = null;
        /// <summary>
        /// Field last picked from either listField or gridField.
        /// </summary>
        Field currentF = null;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds listTable from tables whose name starts with headstring, ignoring case; an
        /// empty string matches every table. Reading AllTables here loads the cached list on first
        /// use. Each row is the name, then two spaces and the description when it differs from the
        /// name, then a marker: " +" when the table exists only as a file, "  -" when it has no
        /// file, "  *" when database and file differ. Example: orders described as 订单 with a
        /// differing file shows "orders  订单  *".
        /// </summary>
        void Filer(string headstring)
        {
            headstring = headstring.ToLower();
            listTable.Items.Clear();
            List<Table> tables= Table.AllTables.FindAll(s=>s.Name.ToLower().IndexOf(headstring)==0);
            foreach (Table table in tables)
            {
                string value;
                if (table.Name == table.CName) value = table.Name+"  ";
                else
                    value = string.Format("{0}  {1}", table.Name, table.CName);

                // Only one marker is added and the checks run in this order, so a file-only table
                // shows " +" and is never tested for differences.
                if (!table.IsSqlExist) value += " +";
                else if (!table.IsFileExist) value += "  -";
                else if (table.IsDifference) value += "  *";
                listTable.Items.Add(value);
            }
        }
        /// <summary>
        /// The settings must reach SqlHelper and Table.TableFilePath before AllTables is first
        /// read, because building that list queries the database and lists that folder.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            common.SqlHelper.SetConnString(Properties.Settings.Default["ConnString"].ToString());
            Table.TableFilePath = Properties.Settings.Default["TableFilePath"].ToString();
            listDomainType.ItemsSource = Enum.GetNames(typeof(DomainType));
           
        }

        private void listTable_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (listTable.SelectedValue != null)
            {
                string name = listTable.SelectedValue.ToString();
                // Splitting on the space character keeps the text before the first space, which is
                // the table name because the description and marker follow after two spaces;
                // "orders  订单  *" gives "orders".
                name = name.Split("  ".ToCharArray())[0];
                // FindTable throws when no table matches, and that exception is not caught here.
                currentT = Table.FindTable(name);
                txtTableCName.Text = currentT.CName;
                txtTableName.Text = currentT.Name;
                // Without a file copy the file description box stays empty.
                txtTableCNameFile.Text = "";
                if(currentT.IsFileExist)
                    txtTableCNameFile.Text = currentT.fileTable.CName;
                listField.Items.Clear();

                // Field rows use the table-row layout, but the markers are read per field: "  -"
                // when the field has no file copy, "  +" when it exists only in the file, "  *"
                // when both exist and differ.
                foreach (Field f in currentT.Fields)
                {
                    string value = string.Format("{0}  {1}", f.Name, f.CName);
                    if (!f.IsExitFile) value += "  -";
                    else if (!f.IsExitSql) value+="  +";
                    else if (f.IsDifference)
                        value += "  *";
                    listField.Items.Add(value);                   
                }


                // The grid is bound to the same Fields list, so it also shows the file-only fields
                // that CompareFile appended.
                gridField.ItemsSource = currentT.Fields;
            }
            // Runs even when the selection has become empty, for example after Filer clears the
            // list, so the field boxes never keep values from a previous table.
            clearFileValue();
        }
        /// <summary>
        /// Empties both the database-side and file-side field boxes; callers then fill in only the
        /// sides the field actually has.
        /// </summary>
        void clearFileValue()
        {
            txtFieldName.Text = "";
            txtFieldCName.Text = "";
            txtLength.Text = "";
            txtDigLength.Text = "";            
            txtType.Text = "";
            checkIsNullable.IsChecked = false;
            checkIsId.IsChecked = false;

            txtFieldCNameFile.Text = "";
            txtLengthFile.Text = "";
            txtDigLengthFile.Text = "";

            checkIsNullableFile.IsChecked = false;
            checkIsIdFile.IsChecked = false;
        }
        private void listField_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (listField.SelectedValue != null)
            {
                string fieldname = listField.SelectedValue.ToString();
                // Same split as for tables: the text before the first space is the field name.
                fieldname = fieldname.Split("  ".ToCharArray())[0];
                Field f = currentT.FindField(fieldname);
                currentF = f;
                // Clearing first means a side the field is missing from stays blank instead of
                // showing the previous field's values.
                clearFileValue();
                txtFieldName.Text = f.Name;
                // Database-side values appear only when the column exists in the database; for a
                // file-only field these boxes stay empty.
                if (f.IsExitSql)
                {
                    txtFieldCName.Text = f.CName;
                    txtLength.Text = f.Length.ToString();
                    txtDigLength.Text = f.DigLength.ToString();
                    txtType.Text = f.SqlType;
                    if (f.IsNullable)
                        checkIsNullable.IsChecked = true;
                    else
                        checkIsNullable.IsChecked = false;
                    if (f.IsId)
                        checkIsId.IsChecked = true;
                    else
                        checkIsId.IsChecked = false;
                }
                // fileField holds the matching field from the file copy; for a file-only field it
                // is the field itself.
                if (f.IsExitFile)
                {
                    txtFieldCNameFile.Text = f.fileField.CName;
                    txtLengthFile.Text = f.fileField.Length.ToString();
                    txtDigLengthFile.Text = f.fileField.DigLength.ToString();
                    if (f.fileField.IsNullable)
                        checkIsNullableFile.IsChecked = true;
                    else
                        checkIsNullableFile.IsChecked = false;
                    if (f.fileField.IsId)
                        checkIsIdFile.IsChecked = true;
                    else
                        checkIsIdFile.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Each keystroke reruns Filer with the trimmed text, which reads AllTables again.
        /// </summary>
        private void textBox1_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Filer(textBox1.Text.Trim());
        }

        /// <summary>
        /// Writes the edited table description to the database; on failure the error is shown and
        /// the completion message is skipped.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (currentT != null)
            {
                try
                {
                    currentT.SetTableCName(txtTableCName.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                MessageBox.Show("更新完成");
            }
        }

        //列表更新sql
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            if (currentT != null)
            {                
                // Sends every field in the grid to the database, changed or not. A field whose
                // description SetFieldCName cannot write stops the rest, and its error is shown.
                foreach (object o in gridField.Items)
                {
                    Field f = o as Field;
                    if (f != null)
                    {
                        try
                        {
                            // Sends whatever CName the Field object holds at this moment as the
                            // column's new description.
                            currentT.SetFieldCName(f, f.CName);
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

        /// <summary>
        /// Writes the current table's JSON file under a name taken from its CName, so after a
        /// description change the table is saved under a new file name.
        /// </summary>
        private void btnSaveFile_Click(object sender, RoutedEventArgs e)
        {
            if (currentT != null)
            {
                currentT.SaveFile();
                MessageBox.Show("保持成功");
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            // Dropping the cache makes the next AllTables read, inside Filer, query the database
            // and read every file again; currentT still points at an object from the old list.
            Table.Reset();
            Filer("");//所有的Table都从新分析了
        }

        private void gridField_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Unlike a pick in the field list, a grid pick fills only the file-side boxes; the
            // database-side boxes stay cleared.
            Field f=gridField.SelectedItem as Field;
            if (f != null)
            {
                currentF = f;
                clearFileValue();
                if (f.IsExitFile)
                {
                    txtFieldCNameFile.Text = f.fileField.CName;
                    txtLengthFile.Text = f.fileField.Length.ToString();
                    txtDigLengthFile.Text = f.fileField.DigLength.ToString();
                    if (f.fileField.IsNullable)
                        checkIsNullableFile.IsChecked = true;
                    else
                        checkIsNullableFile.IsChecked = false;
                    if (f.fileField.IsId)
                        checkIsIdFile.IsChecked = true;
                    else
                        checkIsIdFile.IsChecked = false;
                }
            }
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same case-insensitive name-prefix match as Filer on the filter box text, so
            // a file is saved for every table the list shows.
            List<Table> tables = Table.AllTables.FindAll(s => s.Name.ToLower().IndexOf(textBox1.Text.Trim().ToLower())==0);
            foreach (Table t in tables)
            {
                // An empty description is first replaced by the table name, in memory as well, so
                // the file is not written as just ".txt".
                if (t.CName == "") t.CName = t.Name;
                t.SaveFile();
            }
        }
    }

}

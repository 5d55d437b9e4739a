/*
 * Holds a custom grid's data and layout settings: a DataTable in which every cell is a
 * CustomDataGridCell with its own text and colors, plus one CustromDataGridColmun width entry per
 * column. The constructor fixes the column and row counts and fills every cell. The indexer reads
 * or replaces cells by column first, then row.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace SysCommon
{
    public class CustomDataGridData
    {
        //列の情報
        public List<CustromDataGridColmun> Colmuns { get; private set; }

        //行間
        public double RowHeight { get; set; }

        //フォントサイズ
        public double FontSize { get; set; }

        //データ領域
        public DataTable DataSource { get; private set; }

        //枠の大きさ
        public Thickness BorderThickness { get; set; }

        //枠の色
        public Brush BorderBrush { get; set; }

        //横方向スクロール行数
        public int FrozenColumnCount{get;set;}

        //横方向のスクロールバー表示OFF
        public bool UseHorizontalScrollBar{get;set;}




        //行の情報
        private DataRowCollection Rows
        {
            get
            {
                return DataSource.Rows;
            }
        }

        //列の情報
        //[ゴル][行]で指定する
        public DataColumnCollection Cols
        {
            get
            {
                return DataSource.Columns;
            }
        }

        /// <summary>
        /// Column comes first: this[2, 1] is the third column of the second row. An index outside
        /// the table throws from the DataTable lookup.
        /// </summary>
        public CustomDataGridCell this[int cols, int rows]
        {
            get
            {
                return DataSource.Rows[rows][cols] as CustomDataGridCell;
            }
            set
            {
                DataSource.Rows[rows][cols] = value;
            }
        }



        /// <summary>
        /// The parameter names hide the Colmuns and Rows members, which is why the members are
        /// reached through this.
        /// </summary>
        public  CustomDataGridData(int Colmuns, int Rows)
        {
            this.Colmuns = new List<CustromDataGridColmun>();
            this.RowHeight = 40;
            this.FontSize = 25;

            this.DataSource = new DataTable();
            this.BorderThickness = new Thickness(1);

            this.FrozenColumnCount = 0;
            this.UseHorizontalScrollBar = false;
            
            //行と列にCustomDataGridCell型のオブジェクトを設定する
            for(int index = 0;index < Colmuns;index++)
            {
                // Each column gets an empty name, which DataTable replaces with a default such as
                // Column1, and is typed CustomDataGridCell. A matching width entry keeps Colmuns
                // the same length as the table's columns.
                this.DataSource.Columns.Add("", typeof(CustomDataGridCell));
                this.Colmuns.Add(new CustromDataGridColmun());
            }
            for (int index = 0; index < Rows; index++)
            {
                // Rows are added holding nulls; the loop below then puts a separate
                // CustomDataGridCell in every slot, so no two cells share an object. Example: 3
                // columns by 2 rows yields 6 distinct cells.
                var obj = new CustomDataGridCell[Colmuns];
                this.DataSource.Rows.Add(obj);
            }
            foreach(System.Data.DataRow row in this.DataSource.Rows)
            {
                for(int index = 0;index < row.ItemArray.Length;index++)
                {
                    row[index] = new CustomDataGridCell();
                }
            }
        }

    }

    /// <summary>
    /// 列別の情報
    /// </summary>
    public class CustromDataGridColmun
    {
        /// <summary>
        /// サイズ
        /// </summary>
        public DataGridLength Width;

        public CustromDataGridColmun()
        {
            // One star unit per column shares the available width equally while all columns keep
            // this default.
            Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }
    }

    //１つのセルの中身のデータを表すクラス
    public class CustomDataGridCell
    {
        /// <summary>
        /// 表示テキスト
        /// </summary>
        public string DisplayText { get; set; }

        //文字色
        public Brush ForeColor { get; set; }

        //背景色
        public Brush BackColor { get; set; }

        //1つのセルの設定を行うコンストラクタ
        public CustomDataGridCell()
        {
            this.DisplayText = "";
            this.ForeColor = new SolidColorBrush(Colors.Black);
            this.BackColor = new SolidColorBrush(Colors.White);
        }

        //1つのセルの設定を行うメソッド
        public void SetCell(string Text, Brush ForeColor = null,Brush BackColor = null)
        {
            // The text is always replaced; a null color keeps the cell's current brush.
            this.DisplayText = Text;
            if (ForeColor != null)
            {
                this.ForeColor = ForeColor;
            }
            if (BackColor != null)
            {
                this.BackColor = BackColor;
            }
        }

        /// <summary>
        /// Anything that formats the cell as a string shows its DisplayText.
        /// </summary>
        public override string ToString()
        {
            return DisplayText;
        }

    }

    /// <summary>
    /// 行の情報を表す
    /// </summary>
    public class CustomDataGridRow
    {
        /// <summary>
        /// セル情報のリスト
        /// </summary>
        public List<CustomDataGridCell> Row;
    }






}

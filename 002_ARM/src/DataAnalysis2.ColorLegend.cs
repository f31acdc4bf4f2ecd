/*
 * Declares a tab-kind enum inside DataAnalysis2 and a dialog that lets the user pick which
 * colouring conditions of the analysis are active. The constructor takes the caller's
 * color-to-flag dictionary by reference, so every checkbox click writes straight into it, and it
 * also keeps a snapshot for cancelling. The grid holds six checkbox rows keyed by their cell
 * background color, where the first row (Color.Empty) means "all", followed by four informational
 * rows. Apply only closes the dialog, while Cancel hands the snapshot back through
 * DataAnalysis2.InitCheckAnalysisLocal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ARM.Properties;

using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;

using ZedGraph;

namespace ARM
{
    /// <summary>
    /// Класс форма анализ данных
    /// </summary>
    public partial class DataAnalysis2 : Form
    {
        enum TabType
        {
            /// <summary>
            /// Не определено
            /// </summary>
            None = -1,
            Gr = 0,
            /// <summary>
            /// Получасовки
            /// </summary>
            Gr30 = 1,
            /// <summary>
            /// Автовычитка
            /// </summary>
            Autoread = 2,
            /// <summary>
            /// Журнал событий
            /// </summary>
            Event = 3,
            /// <summary>
            /// Последние данные автовычитки
            /// </summary>
            LastAutoread = 4,
        }
    }

    /// <summary>
    /// Легенда (форма) для вывода таблицы условия раскраски
    /// </summary>
    public class AnalysisColorLegend2 : KryptonForm
    {
        private readonly IContainer components;
        private KryptonDataGridView grd;
        private DataGridViewTextBoxColumn ccol;
        private DataGridViewCheckBoxColumn chekAnalis;
        private Button btnAnalisOK;
        private Button btnAnalisCANSEL;
        /// <summary>
        /// Копия словаря флагов для отмены изменений
        /// </summary>
        private Dictionary<Color, bool> checkCopyAnalis;

        /// <summary>
        /// Словарь флагов выбора состояния Analis условия раскраски.
        /// </summary>
        private Dictionary<Color, bool> checkAnalis = new Dictionary<Color, bool>(5);
        /// <summary>
        /// Класс содержащий анализ расхраски
        /// </summary>
        private DataAnalysis2 dataAnalis;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The text column is a TextAndImageColumn, so its cells are TextAndImageCell instances,
        /// which the constructor casts to attach an image. The grid is read-only, and checkboxes
        /// change only through grd_CellContentClick.
        /// </summary>
        private void InitializeComponent()
        {
            grd = new KryptonDataGridView();
            chekAnalis = new DataGridViewCheckBoxColumn();
            btnAnalisOK = new Button();
            btnAnalisCANSEL = new Button();
            ccol = new TextAndImageColumn();
            ((ISupportInitialize)grd).BeginInit();
            SuspendLayout();
            // 
            // grd
            // 
            grd.AllowUserToAddRows = false;
            grd.AllowUserToDeleteRows = false;
            grd.AllowUserToResizeColumns = false;
            grd.AllowUserToResizeRows = false;
            grd.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            grd.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            grd.ColumnHeadersVisible = false;
            grd.Columns.AddRange(new DataGridViewColumn[] { chekAnalis, ccol });
            grd.Dock = DockStyle.Fill;
            grd.GridStyles.Style = DataGridViewStyle.List;
            grd.GridStyles.StyleBackground = PaletteBackStyle.ControlClient;
            grd.GridStyles.StyleColumn = GridStyle.List;
            grd.GridStyles.StyleDataCells = GridStyle.List;
            grd.GridStyles.StyleRow = GridStyle.List;
            grd.Location = new Point(0, 0);
            grd.MultiSelect = false;
            grd.Name = "grd";
            grd.PaletteMode = PaletteMode.Global;
            grd.ScrollBars = ScrollBars.None;
            grd.ReadOnly = true;
            grd.RowHeadersVisible = false;
            grd.Size = new Size(379, 353);
            grd.StateCommon.Background.Color1 = Color.FromArgb(192, 192, 255);
            grd.StateCommon.BackStyle = PaletteBackStyle.ControlClient;
            grd.TabIndex = 0;
            grd.CellContentClick += new DataGridViewCellEventHandler(grd_CellContentClick);
            // 
            // ccol
            // 
            ccol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            ccol.HeaderText = "Column1";
            ccol.Name = "ccol";
            ccol.ReadOnly = true;
            ccol.Width = 5;
            // 
            // AnalysisColorLegend2
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(379, 413);
            BackColor = Color.FromArgb(192, 192, 255);
            ControlBox = false;
            Controls.Add(btnAnalisOK);
            Controls.Add(btnAnalisCANSEL);
            Controls.Add(grd);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(4);
            Name = "ColorLegend";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Load += new EventHandler(ColorLegend_Load);
            ((ISupportInitialize)grd).EndInit();
            ResumeLayout(false);
            // 
            // chekAnalis
            // 
            chekAnalis.HeaderText = "chekAnalis";
            chekAnalis.MinimumWidth = 6;
            chekAnalis.Name = "chekAnalis";
            chekAnalis.ReadOnly = true;
            chekAnalis.Width = 6;
            // 
            // btnAnalisOK
            // 
            btnAnalisOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnAnalisOK.BackColor = Color.White;
            btnAnalisOK.BackgroundImageLayout = ImageLayout.Center;
            btnAnalisOK.FlatStyle = FlatStyle.Flat;
            btnAnalisOK.Location = new Point(12, 300);
            btnAnalisOK.Name = "btnAnalisOK";
            btnAnalisOK.Size = new Size(110, 30);
            btnAnalisOK.TabIndex = 1;
            btnAnalisOK.Text = "Применить";
            btnAnalisOK.UseVisualStyleBackColor = false;
            btnAnalisOK.Click += new EventHandler(btnAnalisOK_Click);
            // 
            // btnAnalisCANSEL
            // 
            btnAnalisCANSEL.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnAnalisCANSEL.BackColor = Color.White;
            btnAnalisCANSEL.BackgroundImageLayout = ImageLayout.Center;
            btnAnalisCANSEL.FlatStyle = FlatStyle.Flat;
            btnAnalisCANSEL.Location = new Point(163, 300);
            btnAnalisCANSEL.Name = "btnAnalisCANSEL";
            btnAnalisCANSEL.Size = new Size(110, 30);
            btnAnalisCANSEL.TabIndex = 2;
            btnAnalisCANSEL.Text = "Отменить";
            btnAnalisCANSEL.UseVisualStyleBackColor = false;
            btnAnalisCANSEL.Click += new EventHandler(btnAnalisCANSEL_Click);
        }

        /// <summary>
        /// Конструктор - основной (без параметров)
        /// </summary>
        public AnalysisColorLegend2()
        {}

        /// <summary>
        /// Конструктор - основной (с параметрами)
        /// </summary>
        public AnalysisColorLegend2(Dictionary<Color, bool> checkLocalAnalis, DataAnalysis2 dataAnalis, Image[] imgs)
        {
            // Must run first, since every later step uses grd.
            InitializeComponent();

            // This keeps the caller's dictionary instance rather than a copy, so changes made in
            // the dialog are visible to the caller at once and Apply needs no copy-back.
            checkAnalis = checkLocalAnalis;
            this.dataAnalis = dataAnalis;

            // The copy holds bool values, so later toggles on checkAnalis leave this snapshot
            // unchanged, and Cancel restores from it.
            checkCopyAnalis = new Dictionary<Color, bool>(checkLocalAnalis);

            // Row order is fixed: rows 0 to 5 are the checkbox rows, and the click handler relies
            // on index 0 being "all" and 1 to 5 being the individual colors. Each row's flag is
            // looked up by the same color that is then set as its background.
            int _row = grd.Rows.Add(ResultDicToChek(Color.Empty), CommonResource.lbFullAll);
            grd.Rows[_row].Cells[1].Style.BackColor = Color.Empty;
            _row = grd.Rows.Add(ResultDicToChek(Color.LightGreen), CommonResource.cDAfull);
            grd.Rows[_row].Cells[1].Style.BackColor = Color.LightGreen;
            _row = grd.Rows.Add(ResultDicToChek(Color.Gold), CommonResource.cDAnotFull);
            grd.Rows[_row].Cells[1].Style.BackColor = Color.Gold;
            _row = grd.Rows.Add(ResultDicToChek(Color.OrangeRed), CommonResource.cDAnoData);
            grd.Rows[_row].Cells[1].Style.BackColor = Color.OrangeRed;
            _row = grd.Rows.Add(ResultDicToChek(Color.LightGray), CommonResource.lbNoAsk);
            grd.Rows[_row].Cells[1].Style.BackColor = Color.LightGray;
            _row = grd.Rows.Add(ResultDicToChek(Color.Violet), CommonResource.lbWithoutPort);
            grd.Rows[_row].Cells[1].Style.BackColor = Color.Violet;
            // Rows 6 to 9 are legend text only, so each is added with a placeholder false before
            // its checkbox cell is replaced.
            _row = grd.Rows.Add(false, CommonResource.lbCalcD);
            // The checkbox cell is swapped for an empty text cell, so the informational rows show
            // no checkbox. It is removed and inserted (Mono's cell indexer inserts without removing).
            grd.Rows[_row].Cells.RemoveAt(0); grd.Rows[_row].Cells.Insert(0, new DataGridViewTextBoxCell { Value = "" });
            _row = grd.Rows.Add(false, CommonResource.lbCalcC);
            grd.Rows[_row].Cells.RemoveAt(0); grd.Rows[_row].Cells.Insert(0, new DataGridViewTextBoxCell { Value = "" });
            _row = grd.Rows.Add(false, CommonResource.lbDifferent);
            grd.Rows[_row].Cells.RemoveAt(0); grd.Rows[_row].Cells.Insert(0, new DataGridViewTextBoxCell { Value = "" });
            _row = grd.Rows.Add(false, CommonResource.lbAnalysisRcodesAttention + @" ");
            grd.Rows[_row].Cells.RemoveAt(0); grd.Rows[_row].Cells.Insert(0, new DataGridViewTextBoxCell { Value = "" });
            (grd.Rows[_row].Cells[1] as TextAndImageCell).Image = imgs[0];

            // Only the six colored rows are covered. Making the selection color match the
            // background keeps the color key visible when a row is selected.
            for (int i = 0; i < 6; i++)
            {
                grd.Rows[i].Cells[1].Style.SelectionBackColor = grd.Rows[i].Cells[1].Style.BackColor;
            }
        }

        /// <summary>
        /// Событие - основной этап загрузки формы
        /// </summary>
        private void ColorLegend_Load(object sender, EventArgs e)
        {
            // Assumes all rows share row 0's height. For example, 10 rows of 22 px give 220 + 24 +
            // 30 for a button height of 30, so 274 px.
            int _height = grd.Rows[0].Height * grd.Rows.Count + 24 + btnAnalisOK.Height;
            int _width = grd.Columns[0].Width + grd.Columns[1].Width + 6;

            Size = new Size(_width, _height);
            // Places the dialog at a fixed offset of 590 and 80 px from the owner form, so Owner
            // must be non-null when the form loads.
            Location = new Point(Owner.Location.X + 590, Owner.Location.Y + 80);
        }

        /// <summary>
        /// <para>Событие нажатия ячейки - чекбох вкл / выкл</para>
        /// <para>На входе</para>
        /// <para>* sender - таблица</para>
        /// <para>* e - координаты ячейки (в том числе какой столбец)</para>
        /// </summary>
        private void grd_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0) // редактируемый столбец
            {
                // The state is read before flipping, so _state is the old value, and both the cell
                // and the dictionary entry for the row's background color receive its negation.
                bool _state = (bool)grd.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                Color _color = grd.Rows[e.RowIndex].Cells[1].Style.BackColor;
                grd.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = !_state;
                checkAnalis[_color] = !_state;

                // If "all" went from unchecked to checked (old _state false), rows 1 to 5 and
                // their dictionary entries are all set to true. The branch below clears them when
                // "all" is unchecked.
                if (_color == Color.Empty && !_state)
                {
                    for (int i = 1; i < 6; i++)
                    {
                        grd.Rows[i].Cells[0].Value = true;
                        checkAnalis[grd.Rows[i].Cells[1].Style.BackColor] = true;
                    }
                    //чек всех
                }
                else if (_color == Color.Empty && _state)
                {
                    for (int i = 1; i < 6; i++)
                    {
                        grd.Rows[i].Cells[0].Value = false;
                        checkAnalis[grd.Rows[i].Cells[1].Style.BackColor] = false;
                    }
                    //сброс чека всех
                }
            }
            // This runs for any click on rows 1 to 5, in any column, and recomputes the "all"
            // flag. For example, with 4 of 5 checked, row 0 and the Color.Empty entry become
            // false, and checking the fifth makes them true.
            if (e.RowIndex >= 1 && e.RowIndex <= 5)
            {
                int _count = 0;

                for (int i = 1; i < 6; i++)
                {
                    if ((bool)grd.Rows[i].Cells[0].Value)
                        _count++;
                }

                grd.Rows[0].Cells[0].Value = _count == 5;
                checkAnalis[Color.Empty] = _count == 5;
            }
        }

        /// <summary>
        /// Доп функция - для чекбоксов (словарь кладет в таблицу)
        /// </summary>
        /// <returns>Состояние флага для цвета</returns>
        private bool ResultDicToChek(Color color)
        {
            // For a color not in the dictionary, FirstOrDefault yields a default KeyValuePair
            // whose Value is false, so such rows start unchecked.
            return checkAnalis.Where(x => x.Key == color).FirstOrDefault().Value;
        }

        /// <summary>
        /// Событие - нажатие кнопки применить
        /// </summary>
        private void btnAnalisOK_Click(object sender, EventArgs e)
        {
            // On a modal form this closes the dialog. The choices are already in the shared
            // dictionary.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Событие - нажатие кнопки отменить
        /// </summary>
        private void btnAnalisCANSEL_Click(object sender, EventArgs e)
        {
            // The caller is given the snapshot taken at construction, which discards the edits
            // already written into its dictionary.
            dataAnalis.InitCheckAnalysisLocal(checkCopyAnalis);
            Close();
        }
    }
}

/*
 * Lets a user edit a SQL query, test it and map each given source field to a column the query
 * returns. Both Test and Conclude pass the text through IsValidSQLAndCheckResult, which screens it
 * with IsValidSqlWebReport and then runs it through SQLUtility. When the run returns rows, the
 * form shows them and turns the result's column headers into the choices of the mapping grid's
 * Destination combo column. Conclude then copies each combo choice back into its MappingField by
 * row position. Only when every field has a choice does it store QuerySQL and close with
 * DialogResult.OK.
 */
using Api.Swagger;
using CustomDataGridView.Lib.Extensions;
using CustomDataGridView.Lib.Models;
using VelvaTo.Core.Models;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace VelvaTo.SQLServer.Views
{
    public class FormQueryBuilder : Form
    {
        #region Contructor

        public FormQueryBuilder()
        {
            InitializeComponent();
        }

        public FormQueryBuilder(ISmartApp smartApp, string querySQL, string querySQLDefault, List<MappingField> mappingFields) : this()
        {
            SmartApp = smartApp;
            // A null list becomes empty, so the grid binding and the All check in
            // MappingFieldIsValidated still work and pass trivially.
            MappingFields = mappingFields ?? new List<MappingField>();
            QuerySQLDefault = querySQLDefault;
            textBoxSQL.Text = querySQL;
        }

        #endregion

        #region Properties

        private List<MappingField> mappingFields = new List<MappingField>();
        public ISmartApp SmartApp { get; set; }
        public List<MappingField> MappingFields
        {
            get
            {
                return mappingFields;
            }
            private set
            {
                mappingFields = value;
            }
        }

        /// <summary>
        /// The same instance is cleared and refilled on each test that returns rows, then set again
        /// as the combo column's DataSource.
        /// </summary>
        private List<string> mappingFieldsDestination = new List<string>();

        public List<string> MappingFieldsDestination
        {
            get
            {
                return mappingFieldsDestination;
            }
            private set
            {
                mappingFieldsDestination = value;
            }
        }

        private string querySQLDefault;
        public string QuerySQLDefault
        {
            get
            {
                return querySQLDefault;
            }
            set
            {
                querySQLDefault = value;
            }
        }

        private string querySQL;
        public string QuerySQL
        {
            get
            {
                return querySQL;
            }
            set
            {
                querySQL = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Accepts only text that starts with "select" after lowercasing, trimming and stripping
        /// comment lines. It rejects any listed keyword found as a whole word anywhere, including
        /// inside string literals. For example, "select updated_at from t" passes because
        /// \bupdate\b needs a boundary after the "e", while "select 'drop' from t" fails.
        /// </summary>
        private bool IsValidSqlWebReport(string query)
        {
            string scriptClean = query.ToLower().Trim();

            scriptClean = RemoveCommentsFromSQL(scriptClean);

            if (scriptClean.StartsWith("select"))
            {
                foreach (string comparison in new List<string> { "insert", "update", "delete", "create", "alter", "drop", "truncate", "exec", "execute", "merge", "grant", "revoke" })
                {
                    if (Regex.IsMatch(scriptClean, "\\b" + comparison + "\\b"))
                    {
                        return false;
                    }
                }




                return true;
            }
            else
            {
                return false;
            }
        }

        private string RemoveCommentsFromSQL(string sql)
        {
            // Multiline mode makes ^ match at each line start, so only whole lines that begin with
            // "--" and end with a line break are removed; a trailing "--" line with no line break,
            // or a "--" after code, stays.
            return Regex.Replace(sql, "^\\s*--.*\r?\n", string.Empty, RegexOptions.Multiline);
        }

        private bool MappingFieldIsValidated()
        {
            // This relies on the grid rows being in the same order and number as MappingFields,
            // since the grid is bound to that list. AllowUserToAddRows is false, so there is no
            // trailing new-row entry to offset the indexes.
            var destinations = dataGridViewMapping.Rows.Cast<DataGridViewRow>().Select(x => x.Cells["Destination"].Value).ToList();
            // Percorrer as MappingFields e adicionar o nome que foi selecionada nas opções de mapeamento
            for (int i = 0; i < MappingFields.Count; i++)
            {
                // The combo column is added unbound, so a selection lives only in the cell until
                // it is copied here into the model.
                MappingFields[i].Destination = destinations[i]?.ToString();
            }

            // Validar se todos possuem mapeamento para a coluna destino
            bool isValid = MappingFields.All(x => !string.IsNullOrEmpty(x.Destination));

            if (!isValid)
            {
                labelStatusQuery.ForeColor = System.Drawing.Color.Red;
                labelStatusQuery.Text = "Todos os campos tem que possuir mapeamento.";

                return isValid;

            }
            else
            {
                labelStatusQuery.ForeColor = System.Drawing.Color.Blue;
            }

            return isValid;
        }

        /// <summary>
        /// Sets only the status text; the callers choose its color from the returned value. A query
        /// that runs but returns no rows still counts as valid. In that case the result grid and
        /// the combo choices keep whatever an earlier successful test loaded.
        /// </summary>
        private bool IsValidSQLAndCheckResult(string query)
        {
            if (IsValidSqlWebReport(query))
            {
                try
                {
                    DataTable dtResult = new SQLUtility(SmartApp).GetDataTable(query);

                    #region SQL válido

                    if (dtResult != null)
                    {
                        if (dtResult.Rows.Count > 0)
                        {
                            #region SQL retorno de linhas

                            dataGridViewDestinationColumn.DataSource = dtResult;

                            // Headers are read after binding, so the combo offers exactly the
                            // returned column names, such as "id" and "name" for "select id, name
                            // from t".
                            MappingFieldsDestination.Clear();
                            for (int i = 0; i < dataGridViewDestinationColumn.Columns.Count; i++)
                            {
                                MappingFieldsDestination.Add(dataGridViewDestinationColumn.Columns[i].HeaderText);
                            }
                            ((DataGridViewComboBoxColumn)dataGridViewMapping.Columns["Destination"]).DataSource = MappingFieldsDestination;

                            labelStatusQuery.Text = "SQL válido, retornando linhas";

                            return true;


                            #endregion
                        }
                        else
                        {
                            #region SQL válido, mas sem retorno de linhas 

                            labelStatusQuery.Text = "SQL válido, mas sem retorno de linhas";

                            return true;

                            #endregion
                        }

                    }
                    else
                    {
                        #region SQL inválido

                        labelStatusQuery.Text = "SQL inválido";

                        return false;

                        #endregion
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    labelStatusQuery.Text = "SQL inválido: " + ex.Message;

                    return false;
                }
            }
            else
            {
                #region SQL inválido
                labelStatusQuery.Text = "SQL inválido";

                return false;
                #endregion
            }
        }

        private void PopulateGridView()
        {
            // Binding generates a text column per MappingField property, including Source and
            // Destination.
            dataGridViewMapping.DataSource = MappingFields;


            // The designer sets this grid read-only; editing is reopened here, with Source locked,
            // so only the Destination choice can change.
            dataGridViewMapping.ReadOnly = false;
            DataGridViewColumn colSourceName = dataGridViewMapping.Columns["Source"];

            colSourceName.ReadOnly = true;
            colSourceName.HeaderText = "Título do campo";

            // The generated text column is replaced by a combo column with the same name, so the
            // lookups by "Destination" elsewhere find the combo. It has no choices until a test
            // returns rows.
            dataGridViewMapping.Columns.Remove("Destination");

            int indexComboBoxColumn = dataGridViewMapping.Columns.Add(new DataGridViewComboBoxColumn()
            {
                Name = "Destination",
                HeaderText = "Campo destino",
                ReadOnly = false
            });

        }

        #endregion

        #region Events

        private void FormQueryBuilder_Load(object sender, EventArgs e)
        {
            PopulateGridView();
        }

        private void buttonTest_Click(object sender, EventArgs e)
        {
            string query = textBoxSQL.Text;

            bool isValid = IsValidSQLAndCheckResult(query);

            // Caso seja um SQL válido, pintar o status_cor de azul, caso seja inválido, pintar o status_cor de vermelho
            if (isValid)
            {
                labelStatusQuery.ForeColor = System.Drawing.Color.Blue;
            }
            else
            {
                labelStatusQuery.ForeColor = System.Drawing.Color.Red;
            }
        }

        private void buttonConcluir_Click(object sender, EventArgs e)
        {
            string query = textBoxSQL.Text;
            // The query is re-run here rather than trusting an earlier Test, so edits made after
            // testing are checked and refresh the combo choices before the mapping is read.
            bool isValid = IsValidSQLAndCheckResult(query);

            if (isValid)
            {
                bool mappingIsValid = MappingFieldIsValidated();
                if (mappingIsValid)
                {
                    // QuerySQL is written only on success; Cancel and the restore button leave it
                    // unchanged.
                    QuerySQL = textBoxSQL.Text;

                    DialogResult = DialogResult.OK;
                    Close();
                }
            }

        }

        private void buttonCancelar_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonRestoreQueryDefault_Click(object sender, EventArgs e)
        {
            // Replaces only the editor text; it must be tested or concluded again to take effect.
            textBoxSQL.Text = QuerySQLDefault;
        }

        #endregion

        #region Designer

        /// <summary>
        /// The two custom grids are created with this container, so disposing it releases them
        /// along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the query panel docks at the top and the buttons at the bottom, and
        /// the two grids fill the rest side by side. The top and bottom panels are added to the
        /// form after panelGrids, so they claim their edges before the fill panel takes the
        /// remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormQueryBuilder));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.panelQuery = new System.Windows.Forms.Panel();
            this.textBoxSQL = new System.Windows.Forms.TextBox();
            this.panelQueryActions = new System.Windows.Forms.Panel();
            this.labelStatusQuery = new System.Windows.Forms.Label();
            this.buttonTest = new System.Windows.Forms.Button();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonCancelar = new System.Windows.Forms.Button();
            this.buttonConcluir = new System.Windows.Forms.Button();
            this.panelGrids = new System.Windows.Forms.Panel();
            this.groupBoxDestinationColumn = new System.Windows.Forms.GroupBox();
            this.groupBoxMapping = new System.Windows.Forms.GroupBox();
            this.buttonRestoreQueryDefault = new System.Windows.Forms.Button();
            this.dataGridViewDestinationColumn = new Component.DataGridView(this.components);
            this.dataGridViewMapping = new Component.DataGridView(this.components);
            this.panelQuery.SuspendLayout();
            this.panelQueryActions.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.panelGrids.SuspendLayout();
            this.groupBoxDestinationColumn.SuspendLayout();
            this.groupBoxMapping.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.dataGridViewDestinationColumn).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.dataGridViewMapping).BeginInit();
            this.SuspendLayout();
            // 
            // panelQuery
            // 
            this.panelQuery.Controls.Add(this.textBoxSQL);
            this.panelQuery.Controls.Add(this.panelQueryActions);
            this.panelQuery.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelQuery.Location = new System.Drawing.Point(0, 0);
            this.panelQuery.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelQuery.Name = ResourceStrings.ReadString(5610);
            this.panelQuery.Size = new System.Drawing.Size(1195, 441);
            this.panelQuery.TabIndex = 114;
            // 
            // textBoxSQL
            // 
            this.textBoxSQL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxSQL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxSQL.Font = new System.Drawing.Font(ResourceStrings.ReadString(5619), 8.25F);
            this.textBoxSQL.Location = new System.Drawing.Point(0, 0);
            this.textBoxSQL.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.textBoxSQL.Multiline = true;
            this.textBoxSQL.Name = ResourceStrings.ReadString(5660);
            this.textBoxSQL.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxSQL.Size = new System.Drawing.Size(1195, 379);
            this.textBoxSQL.TabIndex = 120;
            // 
            // panelQueryActions
            // 
            this.panelQueryActions.Controls.Add(this.buttonRestoreQueryDefault);
            this.panelQueryActions.Controls.Add(this.labelStatusQuery);
            this.panelQueryActions.Controls.Add(this.buttonTest);
            this.panelQueryActions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelQueryActions.Location = new System.Drawing.Point(0, 379);
            this.panelQueryActions.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelQueryActions.Name = ResourceStrings.ReadString(5671);
            this.panelQueryActions.Size = new System.Drawing.Size(1195, 62);
            this.panelQueryActions.TabIndex = 115;
            // 
            // labelStatusQuery
            // 
            this.labelStatusQuery.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.labelStatusQuery.Font = new System.Drawing.Font(ResourceStrings.ReadString(3574), 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.labelStatusQuery.Location = new System.Drawing.Point(16, 17);
            this.labelStatusQuery.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelStatusQuery.Name = ResourceStrings.ReadString(5692);
            this.labelStatusQuery.Size = new System.Drawing.Size(821, 25);
            this.labelStatusQuery.TabIndex = 138;
            this.labelStatusQuery.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // buttonTest
            // 
            this.buttonTest.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonTest.Font = new System.Drawing.Font(ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.buttonTest.Location = new System.Drawing.Point(1015, 12);
            this.buttonTest.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.buttonTest.Name = ResourceStrings.ReadString(5709);
            this.buttonTest.Size = new System.Drawing.Size(164, 37);
            this.buttonTest.TabIndex = 130;
            this.buttonTest.Text = ResourceStrings.ReadString(5720);
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // panelButtons
            // 
            this.panelButtons.BackColor = System.Drawing.SystemColors.Control;
            this.panelButtons.Controls.Add(this.buttonCancelar);
            this.panelButtons.Controls.Add(this.buttonConcluir);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Location = new System.Drawing.Point(0, 704);
            this.panelButtons.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelButtons.Name = ResourceStrings.ReadString(5735);
            this.panelButtons.Size = new System.Drawing.Size(1195, 52);
            this.panelButtons.TabIndex = 116;
            // 
            // buttonCancelar
            // 
            this.buttonCancelar.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCancelar.Font = new System.Drawing.Font(ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.buttonCancelar.Location = new System.Drawing.Point(845, 4);
            this.buttonCancelar.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.buttonCancelar.Name = ResourceStrings.ReadString(5750);
            this.buttonCancelar.Size = new System.Drawing.Size(163, 38);
            this.buttonCancelar.TabIndex = 135;
            this.buttonCancelar.Text = ResourceStrings.ReadString(5765);
            this.buttonCancelar.UseVisualStyleBackColor = true;
            this.buttonCancelar.Click += new System.EventHandler(this.buttonCancelar_Click);
            // 
            // buttonConcluir
            // 
            this.buttonConcluir.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonConcluir.BackColor = System.Drawing.Color.FromArgb(41, 85, 172);
            this.buttonConcluir.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonConcluir.Font = new System.Drawing.Font(ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.buttonConcluir.ForeColor = System.Drawing.Color.White;
            this.buttonConcluir.Location = new System.Drawing.Point(1016, 4);
            this.buttonConcluir.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.buttonConcluir.Name = ResourceStrings.ReadString(5784);
            this.buttonConcluir.Size = new System.Drawing.Size(163, 38);
            this.buttonConcluir.TabIndex = 134;
            this.buttonConcluir.Text = ResourceStrings.ReadString(5795);
            this.buttonConcluir.UseVisualStyleBackColor = false;
            this.buttonConcluir.Click += new System.EventHandler(this.buttonConcluir_Click);
            // 
            // panelGrids
            // 
            this.panelGrids.Controls.Add(this.groupBoxDestinationColumn);
            this.panelGrids.Controls.Add(this.groupBoxMapping);
            this.panelGrids.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGrids.Location = new System.Drawing.Point(0, 441);
            this.panelGrids.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelGrids.Name = ResourceStrings.ReadString(5812);
            this.panelGrids.Size = new System.Drawing.Size(1195, 263);
            this.panelGrids.TabIndex = 117;
            // 
            // groupBoxDestinationColumn
            // 
            this.groupBoxDestinationColumn.Controls.Add(this.dataGridViewDestinationColumn);
            this.groupBoxDestinationColumn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDestinationColumn.Location = new System.Drawing.Point(367, 0);
            this.groupBoxDestinationColumn.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBoxDestinationColumn.Name = ResourceStrings.ReadString(5823);
            this.groupBoxDestinationColumn.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBoxDestinationColumn.Size = new System.Drawing.Size(828, 263);
            this.groupBoxDestinationColumn.TabIndex = 136;
            this.groupBoxDestinationColumn.TabStop = false;
            this.groupBoxDestinationColumn.Text = ResourceStrings.ReadString(5840);
            // 
            // groupBoxMapping
            // 
            this.groupBoxMapping.Controls.Add(this.dataGridViewMapping);
            this.groupBoxMapping.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBoxMapping.Location = new System.Drawing.Point(0, 0);
            this.groupBoxMapping.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBoxMapping.Name = ResourceStrings.ReadString(5859);
            this.groupBoxMapping.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBoxMapping.Size = new System.Drawing.Size(367, 263);
            this.groupBoxMapping.TabIndex = 135;
            this.groupBoxMapping.TabStop = false;
            this.groupBoxMapping.Text = ResourceStrings.ReadString(5890);
            // 
            // buttonRestoreQueryDefault
            // 
            this.buttonRestoreQueryDefault.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonRestoreQueryDefault.Font = new System.Drawing.Font(ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.buttonRestoreQueryDefault.Location = new System.Drawing.Point(845, 12);
            this.buttonRestoreQueryDefault.Margin = new System.Windows.Forms.Padding(4);
            this.buttonRestoreQueryDefault.Name = ResourceStrings.ReadString(5931);
            this.buttonRestoreQueryDefault.Size = new System.Drawing.Size(163, 37);
            this.buttonRestoreQueryDefault.TabIndex = 139;
            this.buttonRestoreQueryDefault.Text = ResourceStrings.ReadString(5958);
            this.buttonRestoreQueryDefault.UseVisualStyleBackColor = true;
            this.buttonRestoreQueryDefault.Click += new System.EventHandler(this.buttonRestoreQueryDefault_Click);
            // 
            // dataGridViewDestinationColumn
            // 
            this.dataGridViewDestinationColumn.AllowUserToAddRows = false;
            this.dataGridViewDestinationColumn.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewDestinationColumn.ChangeColumnTypesToCustom = true;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.ActiveBorder;
            dataGridViewCellStyle1.Font = new System.Drawing.Font(ResourceStrings.ReadString(5619), 8.25F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewDestinationColumn.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewDestinationColumn.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewDestinationColumn.ColumnsNotAvailable = (List<string>)resources.GetObject(ResourceStrings.ReadString(5991));
            this.dataGridViewDestinationColumn.ColumnsToBold = (List<string>)resources.GetObject(ResourceStrings.ReadString(6050));
            this.dataGridViewDestinationColumn.ColumnsToHide = (List<string>)resources.GetObject(ResourceStrings.ReadString(6097));
            this.dataGridViewDestinationColumn.ColumnsToValidateOnlyCurrency = (List<string>)resources.GetObject(ResourceStrings.ReadString(6144));
            this.dataGridViewDestinationColumn.ColumnsToValidateOnlyNumber = (List<string>)resources.GetObject(ResourceStrings.ReadString(6223));
            this.dataGridViewDestinationColumn.ColumnsToValidateOnlyPercentage = (List<string>)resources.GetObject(ResourceStrings.ReadString(6298));
            this.dataGridViewDestinationColumn.CustomFormatInfo = (System.Globalization.NumberFormatInfo)resources.GetObject(ResourceStrings.ReadString(6381));
            this.dataGridViewDestinationColumn.DataGridViewColumnButtonEvents = null;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font(ResourceStrings.ReadString(5619), 8.25F);
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewDestinationColumn.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridViewDestinationColumn.DefaultDataGridViewConfiguration = null;
            this.dataGridViewDestinationColumn.DefaultDataGridViewConfigurationDetail = null;
            this.dataGridViewDestinationColumn.DefaultDataGridViewSettings = null;
            this.dataGridViewDestinationColumn.DefaultDataGridViewSettingsJSON = "";
            this.dataGridViewDestinationColumn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewDestinationColumn.EnableRowDetails = false;
            this.dataGridViewDestinationColumn.GridColor = System.Drawing.SystemColors.Control;
            this.dataGridViewDestinationColumn.InputValue = "";
            this.dataGridViewDestinationColumn.Location = new System.Drawing.Point(4, 19);
            this.dataGridViewDestinationColumn.Margin = new System.Windows.Forms.Padding(4);
            this.dataGridViewDestinationColumn.Name = ResourceStrings.ReadString(6434);
            this.dataGridViewDestinationColumn.ReadOnly = true;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font(ResourceStrings.ReadString(5619), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.Padding = new System.Windows.Forms.Padding(41);
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewDestinationColumn.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewDestinationColumn.RowHeadersWidth = 51;
            this.dataGridViewDestinationColumn.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewDestinationColumn.Size = new System.Drawing.Size(820, 240);
            this.dataGridViewDestinationColumn.TabIndex = 134;
            this.dataGridViewDestinationColumn.TopLeftButtonBackColor = System.Drawing.Color.White;
            this.dataGridViewDestinationColumn.TopLeftButtonFlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.dataGridViewDestinationColumn.TopLeftButtonImage = (System.Drawing.Image)resources.GetObject(ResourceStrings.ReadString(6453));
            this.dataGridViewDestinationColumn.TopLeftButtonVisible = false;
            this.dataGridViewDestinationColumn.TopLeftButtonWidth = 33;
            this.dataGridViewDestinationColumn.WorkstationID = 0;
            // 
            // dataGridViewMapping
            // 
            this.dataGridViewMapping.AllowUserToAddRows = false;
            this.dataGridViewMapping.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewMapping.ChangeColumnTypesToCustom = true;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.ActiveBorder;
            dataGridViewCellStyle4.Font = new System.Drawing.Font(ResourceStrings.ReadString(5619), 8.25F);
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewMapping.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.dataGridViewMapping.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewMapping.ColumnsNotAvailable = (List<string>)resources.GetObject(ResourceStrings.ReadString(6510));
            this.dataGridViewMapping.ColumnsToBold = (List<string>)resources.GetObject(ResourceStrings.ReadString(6583));
            this.dataGridViewMapping.ColumnsToHide = (List<string>)resources.GetObject(ResourceStrings.ReadString(6644));
            this.dataGridViewMapping.ColumnsToValidateOnlyCurrency = (List<string>)resources.GetObject(ResourceStrings.ReadString(6705));
            this.dataGridViewMapping.ColumnsToValidateOnlyNumber = (List<string>)resources.GetObject(ResourceStrings.ReadString(6798));
            this.dataGridViewMapping.ColumnsToValidateOnlyPercentage = (List<string>)resources.GetObject(ResourceStrings.ReadString(6887));
            this.dataGridViewMapping.CustomFormatInfo = (System.Globalization.NumberFormatInfo)resources.GetObject(ResourceStrings.ReadString(6984));
            this.dataGridViewMapping.DataGridViewColumnButtonEvents = null;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle5.Font = new System.Drawing.Font(ResourceStrings.ReadString(5619), 8.25F);
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewMapping.DefaultCellStyle = dataGridViewCellStyle5;
            this.dataGridViewMapping.DefaultDataGridViewConfiguration = null;
            this.dataGridViewMapping.DefaultDataGridViewConfigurationDetail = null;
            this.dataGridViewMapping.DefaultDataGridViewSettings = null;
            this.dataGridViewMapping.DefaultDataGridViewSettingsJSON = "";
            this.dataGridViewMapping.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewMapping.EnableRowDetails = false;
            this.dataGridViewMapping.GridColor = System.Drawing.SystemColors.Control;
            this.dataGridViewMapping.InputValue = "";
            this.dataGridViewMapping.Location = new System.Drawing.Point(4, 19);
            this.dataGridViewMapping.Margin = new System.Windows.Forms.Padding(4);
            this.dataGridViewMapping.Name = ResourceStrings.ReadString(7051);
            this.dataGridViewMapping.ReadOnly = true;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.Font = new System.Drawing.Font(ResourceStrings.ReadString(5619), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle6.Padding = new System.Windows.Forms.Padding(41);
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewMapping.RowHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.dataGridViewMapping.RowHeadersWidth = 51;
            this.dataGridViewMapping.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewMapping.Size = new System.Drawing.Size(359, 240);
            this.dataGridViewMapping.TabIndex = 135;
            this.dataGridViewMapping.TopLeftButtonBackColor = System.Drawing.Color.White;
            this.dataGridViewMapping.TopLeftButtonFlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.dataGridViewMapping.TopLeftButtonImage = (System.Drawing.Image)resources.GetObject(ResourceStrings.ReadString(7084));
            this.dataGridViewMapping.TopLeftButtonVisible = false;
            this.dataGridViewMapping.TopLeftButtonWidth = 33;
            this.dataGridViewMapping.WorkstationID = 0;
            // 
            // FormQueryBuilder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1195, 756);
            this.Controls.Add(this.panelGrids);
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.panelQuery);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = ResourceStrings.ReadString(7155);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ResourceStrings.ReadString(7188);
            this.Load += new System.EventHandler(this.FormQueryBuilder_Load);
            this.panelQuery.ResumeLayout(false);
            this.panelQuery.PerformLayout();
            this.panelQueryActions.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.panelGrids.ResumeLayout(false);
            this.groupBoxDestinationColumn.ResumeLayout(false);
            this.groupBoxMapping.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.dataGridViewDestinationColumn).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.dataGridViewMapping).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panelQuery;
        private System.Windows.Forms.Panel panelQueryActions;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.TextBox textBoxSQL;
        private System.Windows.Forms.Button buttonTest;
        private System.Windows.Forms.Panel panelGrids;
        private System.Windows.Forms.Button buttonCancelar;
        private System.Windows.Forms.Button buttonConcluir;
        /// <summary>
        /// Shows the rows of the last test that returned data; its headers feed
        /// MappingFieldsDestination.
        /// </summary>
        private Component.DataGridView dataGridViewDestinationColumn;
        private System.Windows.Forms.Label labelStatusQuery;
        private System.Windows.Forms.GroupBox groupBoxDestinationColumn;
        private System.Windows.Forms.GroupBox groupBoxMapping;
        private Component.DataGridView dataGridViewMapping;
        private System.Windows.Forms.Button buttonRestoreQueryDefault;

        #endregion
    }
}

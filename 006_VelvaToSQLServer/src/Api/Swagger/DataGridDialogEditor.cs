/*
 * Shows a designer-supplied form as a modal editor for a grid property. EditValue creates the form
 * once through reflection, hands it the grid exposed by the edited control, and shows it inside a
 * designer transaction that is committed on OK and cancelled otherwise. While the form is shown,
 * the grid borrows the control's site. The original value is always returned unchanged.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using System.Reflection;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System;
using System.ComponentModel;
using VelvaTo.SQLServer.Views.UserControls;

namespace Api.Swagger
{
	internal class DataGridDialogEditor : UITypeEditor
	{
		/// <summary>
		/// Created on the first edit and reused by later edits through this editor instance.
		/// </summary>
		private System.Windows.Forms.Form columnCollectionDialog;
		private DataGridDialogEditor() : base()
		{
		}
		private static System.Windows.Forms.Form CreateColumnCollectionDialog(System.IServiceProvider serviceProvider)
		{
			// Takes the first non-public instance constructor of a type from the designer assembly
			// and passes it the service provider.
			return (System.Windows.Forms.Form)System.Reflection.Assembly.Load(typeof (System.Windows.Forms.Design.ControlDesigner).Assembly.ToString()).GetType(ResourceStrings.ReadString(8060)).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0].Invoke(new object[] {serviceProvider});
		}
		public static void AssignDataGridView(System.Windows.Forms.Form dialog, System.Windows.Forms.DataGridView dataGridView)
		{
			// Gives the grid to the form by calling a non-public instance method through
			// reflection.
			dialog.GetType().GetMethod(ResourceStrings.ReadString(8185), BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] {dataGridView});
		}
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider != null)
			{
				if (context != null)
				{
					IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof (IWindowsFormsEditorService));
					if (editorService == null || context.Instance == null)
					{
						return value;
					}
					IDesignerHost designerHost = (IDesignerHost)provider.GetService(typeof (IDesignerHost));
					if (designerHost == null)
					{
						return value;
					}
					if (columnCollectionDialog == null)
					{
						columnCollectionDialog = CreateColumnCollectionDialog(provider);
					}
					// context.Instance must implement IDataGridView and derive from UserControl,
					// or these casts throw.
					System.Windows.Forms.DataGridView dataGridView = (((VelvaTo.SQLServer.Views.UserControls.IDataGridView)context.Instance).DataGridView);
					ISite originalSite = dataGridView.Site;
					// Lends the outer control's site to the inner grid so designer services reach
					// it while the form runs.
					dataGridView.Site = ((System.Windows.Forms.UserControl)context.Instance).Site;
					AssignDataGridView(columnCollectionDialog, dataGridView);
					using (DesignerTransaction transaction = designerHost.CreateTransaction(ResourceStrings.ReadString(8224)))
					{
						if (editorService.ShowDialog(columnCollectionDialog) == System.Windows.Forms.DialogResult.OK)
						{
							transaction.Commit();
						}
						else
						{
							transaction.Cancel();
						}
					}
					// Gives the grid back its own site after the transaction is disposed.
					dataGridView.Site = originalSite;
				}
			}
			return value;
		}
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal makes the property grid offer an ellipsis button that calls EditValue.
			return UITypeEditorEditStyle.Modal;
		}
	}
}

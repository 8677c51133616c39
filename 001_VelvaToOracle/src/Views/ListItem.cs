/*
 * Holds a service name together with its display name, and uses the display name as the item's
 * text.
 */
using System.ComponentModel;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;

namespace VelvaTo.Oracle.Views
{
	public class ListItem
	{
		private readonly string _serviceName;
		private readonly string _displayName;

		public ListItem( string serviceName, string displayName )
		{
			this._serviceName = serviceName;
			this._displayName = displayName;
		}

		public string ServiceName
		{
			get
			{
				return _serviceName;
			}
		}

		public string DisplayName
		{
			get
			{
				return _displayName;
			}
		}

		/// <summary>
		/// Windows Forms list controls show ToString when no DisplayMember is set, so items appear
		/// under their display name.
		/// </summary>
		public override string ToString()
		{
			return this.DisplayName;
		}
	}
}

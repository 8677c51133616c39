namespace VelvaTo.SQLite.Utilities
{
	/// <summary>
	/// Internal class exposing the AxHost conversion of images to OLE pictures.
	/// </summary>
	class PictureConverter : System.Windows.Forms.AxHost
	{
		/// <summary>
		/// Internal class, non-instantiable
		/// </summary>
		PictureConverter() : base(string.Empty)
		{
		}

		/// <summary>
		/// Get a Picture object from an Image object.
		/// </summary>
		/// <param name="image">The Image object to convert.</param>
		/// <returns>A Picture object based on the given Image</returns>
		public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
		{
			return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
		}
	};

}

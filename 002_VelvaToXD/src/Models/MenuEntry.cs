/*
 * Describes one menu command as a tree node, with title, command and parent ids, a picture given
 * by handle, name or StdPicture, and nested ChildItems, which starts empty rather than null.
 */
using System.Collections.Generic;
using stdole;

namespace VelvaTo.XD.Models;

public class MenuEntry
{
    #region VARIABLES
    public int PictureHandle { get; set; }
    public string PictureName { get; set; }
    public string ParentID { get; set; }
    public string CommandID { get; set; }
    public string Title { get; set; }
    public bool BeginGroup { get; set; }

    public StdPicture Picture { get; set; }
    #endregion
    #region OBJECTS
    public List<MenuEntry> ChildItems { get; set; }= new List<MenuEntry>();
    #endregion
}

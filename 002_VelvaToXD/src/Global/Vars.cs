using System.Collections.Generic;

namespace VelvaTo.XD.Global;

/// <summary>
/// Attribute names are matched in Portuguese and English. A name must be added to the list before
/// it is recognised.
/// </summary>
internal static class Vars
{
    /// <summary>
    /// To be used when you want to capture what is the color of a product.
    /// </summary>
    public static readonly List<string> ColorKeywords = new List<string> { "cor", "color", "colour" };

    /// <summary>
    /// To be used when you want to capture what is the size of the product.
    /// </summary>
    public static readonly List<string> SizeKeywords = new List<string> { "tamanho", "size", "dimension" };
}

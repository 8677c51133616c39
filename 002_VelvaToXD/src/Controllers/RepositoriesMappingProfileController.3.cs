using AutoMapper;
using VelvaTo.Core.Models;
using VelvaTo.XD.Views.Component;
using System.Linq.Expressions;
using ColorItem = VelvaTo.Core.Models.ColorItem;
using ItemAttribute = XDPeople.Entities.ItemAttribute;
using ItemName = VelvaTo.Core.Models.ItemName;

namespace VelvaTo.XD.Controllers
{
    public partial class RepositoriesMappingProfileController
    {
    }
}

using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Zalveren.Utilities.Models
{
    /// <summary>
    /// Represents plugin configuration model
    /// </summary>
    public partial class ConfigurationModel
    {
    }
}

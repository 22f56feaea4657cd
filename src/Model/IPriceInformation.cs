using AlbeLix.Models;

using LordaNia;

namespace MinoDor.Model.Interfaces
{
    /// <summary>
    /// What every purchase screen needs: the application it sells and the language to show it in.
    /// </summary>
    public interface IPriceInformation
    {
        AppInformation AppInformation { get; }
        Language Language { get; }
    }
}

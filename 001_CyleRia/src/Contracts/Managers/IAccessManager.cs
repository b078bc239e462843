/*
 * Contract exposing a current access state and a whole-day count, plus an asynchronous update call
 * that returns an AccessStateEnum value.
 */
using System.Threading.Tasks;
using CyleRia.Models.Enums;

namespace CyleRia.Contracts.Managers
{
    public interface IAccessManager
    {
        AccessStateEnum AccessState { get; }
        int DaysRemaining { get; }
        Task<AccessStateEnum> UpdateAccessState();
    }
}

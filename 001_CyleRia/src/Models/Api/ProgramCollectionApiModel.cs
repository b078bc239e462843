/*
 * Wraps the list of programs returned in one listing.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    public class ProgramCollectionApiModel
    {
        public List<ProgramApiModel> ProgramListItems { get; set; }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// One catalogue entry's list of other database entries, kept in the designer's order (for
    /// example the task generators a character hands out).
    /// </summary>
    public class FilterDatabaseLocalData : ScriptableObject {
        public List<DatabaseEntry> entries = new List<DatabaseEntry>();
    }
}

/*
 * Declares two members that each take a sequence of objects: one sets dynamic inner keys, the
 * other reports whether they changed.
 */
using System.Collections.Generic;

namespace Obravel.Storage
{
    public interface IDynamicGSI
    {
        void SetDynamicInnerKeys(IEnumerable<object> values);

        bool IsChangedDynamicInnerKeys(IEnumerable<object> values);
    }
}

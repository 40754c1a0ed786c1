/*
 * Pairs a field name with a settable client-side DateTime.
 */
using System;

namespace Common
{
    public interface IUpdateTimeHolder
    {
        String triggerFieldName { get; }
        DateTime updatedOnClient { get; set; }
    }
}

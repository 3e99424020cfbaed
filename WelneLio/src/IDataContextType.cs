/*
 * Exposes a data-context Type through a single read-only property.
 */
using System;

namespace WelneLio
{
    public interface IDataContextType
    {
        Type DataContextType { get; }
    }
}

/*
 * Holds one activity's name, optional report span, and optional start and end fund values.
 */
using System;

namespace MilaLio.Modules
{
    public record ActivitySum(
        string ActivityName,
        TimeSpan? reportlength,
        decimal? reportdays,
        decimal? StartFundValue,
        decimal? EndFundValue);
}

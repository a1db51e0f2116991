/*
 * Receives progress reports: a status label text and a completion value as a Double.
 */
using System;

namespace core.sybeTor.annotations
{
    interface IProgressStatus
    {
       void UpdateStatusLabel(string vc);
       void UpdateProgress(Double percentDone);
       
    }
}

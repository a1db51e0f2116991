/*
 * Internal view of an assignment target: product and its version, book, chapter, verse and
 * combined location.
 */
using System;
using core.sybeTor.location;

namespace core.sybeTor.dailyReading.assignmentLocation
{
    interface IAssignmentLocation
    {
        Int64 GetProductId();

        Int64 GetProductIdVersion();

        Int64 GetBook();

        Int64 GetChapter();
        Int64 GetVerse();

        otVerseLocation GetLocation();
    }
}

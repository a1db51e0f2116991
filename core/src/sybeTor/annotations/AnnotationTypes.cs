/*
 * Annotation kinds are separate bit values, so All is their union: 1 + 16 + 256 + 4096 = 4369.
 */
using System;

namespace core.sybeTor.annotations
{
    public static class AnnotationTypes
    {
        public const Int64 All = Note | Highlight | Bookmark | Ribbon;
        public const Int64 Note = 1;
        public const Int64 Highlight = 16;
        public const Int64 Bookmark = 256;
        public const Int64 Ribbon = 4096;
    }
}

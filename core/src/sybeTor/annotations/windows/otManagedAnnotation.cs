/*
 * Exposes the annotation, category, highlighter and user-tag table names as plain String values by
 * casting the results of the underlying TableName() calls. It also turns a string into an
 * IAnnotation by casting it to otString and passing it to otAnnotation's own parser. Each property
 * asks for the name again on every access, and nothing is cached here.
 */
using System;
using core.talleVia.application;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor;


namespace core.sybeTor.annotations.windows
{
    public static class otManagedAnnotation
    {
        public static String TableName
        {
            get
            {
                return (String) otAnnotation.TableName();
            }
        }
        
        public static IAnnotation CreateFromDataString(string dataString)
        {
            return otAnnotation.CreateFromDataString((otString) dataString);
        }
    }
    
    public static class otAnnotationCategory
    {
        public static String TableName
        {
            get
            {
                // The fully qualified name is required because, inside this class, the bare name
                // otAnnotationCategory resolves to this wrapper, which has no TableName() method.
                return (String) core.sybeTor.annotations.otAnnotationCategory.TableName();
            }
        }
        
        public const string ParentCategoryColumnName = "parent_category_id";
    }
    
    public static class otManagedHighlighter
    {
        public static String TableName
        {
            get
            {
                return (String) otAnnotationHighlighter.TableName();
            }
        }
        
        public const int DEFAULT_BRUSH_ID = 1;
    }
    
    public static class otManagedUserTag
    {
        public static String TableName
        {
            get
            {
                return (String) otAnnotationUserTag.TableName();
            }
        }
    }
}

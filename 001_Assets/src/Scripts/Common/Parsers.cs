/*
 * Attribute that names a parser type for a class, at most once per class; parserType can be set
 * only through the constructor.
 */
using System;

namespace Common
{
    [AttributeUsage (AttributeTargets.Class, AllowMultiple=false)]
    public class CustomParserAttribute:Attribute
    {
        public CustomParserAttribute(Type parser)
        {
            this.parserType = parser;
        }

        public Type parserType
        {
            get;
            private set;
        }
    }
}

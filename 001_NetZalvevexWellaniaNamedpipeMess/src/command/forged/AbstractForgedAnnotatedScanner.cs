using System;
using System.Collections.Generic;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.util;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    /// <summary>
    /// Finds the loaded types that carry the scanner's attribute.
    /// </summary>
    internal abstract class AbstractForgedAnnotatedScanner : ForgedAnnotatedScanner
    {
        protected abstract Type getForgedAnnotationClass();

        public IEnumerable<Type> scan()
        {
            return AttributeUtility.findAllClassesWithAnnotation(getForgedAnnotationClass());
        }
    }
}

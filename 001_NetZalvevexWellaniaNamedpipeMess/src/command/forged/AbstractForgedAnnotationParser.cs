using System;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.exception;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    /// <summary>
    /// Parses every type the scanner finds into a new registry, and maps a declared type to its
    /// method signature part: primitive, grouping (arrays, lists) of any part, or complex.
    /// </summary>
    internal abstract class AbstractForgedAnnotationParser<RegistryType, ScannerType, T, E>
        : ForgedTypeAnnotationParser<RegistryType, ScannerType, T, E>
        where E : Exception where T : ForgedType where RegistryType : ForgedTypeRegistry<T, E>
        where ScannerType : ForgedAnnotatedScanner
    {
        protected abstract RegistryType createRegistry();

        protected abstract void parse(Type clazz, RegistryType registry);

        public RegistryType parse(ScannerType scanner)
        {
            RegistryType registry = createRegistry();
            foreach (Type clazz in scanner.scan())
            {
                parse(clazz, registry);
            }
            return registry;
        }

        /// <summary>
        /// The element type of an array or the first type argument of a generic type, else null.
        /// </summary>
        protected Type getGenericClass(Type clazz)
        {
            if (clazz.IsArray)
                return clazz.GetElementType();
            if (clazz.IsGenericType)
                return clazz.GetGenericArguments()[0];
            return null;
        }

        protected MethodSignaturePart getMethodSignaturePart(Type clazz, Type genericClazz, String name,
                                                             ForgedComplexTypeRegistry complexTypeRegistry)
        {
            foreach (PrimitiveMethodSignaturePartType primitive in PrimitiveMethodSignaturePartType.Values)
            {
                if (primitive.isValidMethodSignaturePartTypeClass(clazz))
                    return new PrimitiveMethodSignaturePart(name, primitive);
            }

            if (genericClazz != null)
            {
                MethodSignaturePartType genericType = getMethodSignaturePart(genericClazz, getGenericClass(genericClazz),
                    name, complexTypeRegistry).getMethodSignaturePartType();
                foreach (GroupingType grouping in GroupingType.Values)
                {
                    if (grouping.isValidGroupingClass(clazz, genericType))
                        return new GroupingMethodSignaturePart(name, grouping.createNewGrouping(genericType));
                }
            }

            return new ComplexMethodSignaturePart(name, getComplexMethodSignaturePart(clazz, complexTypeRegistry));
        }

        /// <summary>
        /// Complex types come from the registry filled by the complex type scan.
        /// </summary>
        protected virtual ComplexType getComplexMethodSignaturePart(Type clazz, ForgedComplexTypeRegistry complexTypeRegistry)
        {
            if (complexTypeRegistry.contains(clazz))
                return complexTypeRegistry.get(clazz);
            if (complexTypeRegistry.containsInvalid(clazz.Name))
                throw complexTypeRegistry.getInvalid(clazz.Name);
            return handleUnknownComplexType(clazz);
        }

        protected ComplexType handleUnknownComplexType(Type clazz)
        {
            throw new ForgedCommandUnknownTypeException("Unknown forged type " + clazz +
                ". Is it a primitive, an array or List of a known type, or a class annotated with @ForgedComplexType?");
        }
    }
}

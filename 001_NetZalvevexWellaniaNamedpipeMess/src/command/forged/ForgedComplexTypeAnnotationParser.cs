/*
 * Turns classes marked with ForgedComplexType into ComplexType descriptions and records them in a
 * ForgedComplexTypeRegistry. Each description lists the fields marked with ForgedComplexElement,
 * paired with the signature part that handles that field's type. The base parser calls parse for
 * each scanned class, and parse funnels into getComplexMethodSignaturePart. That method checks the
 * registry first: a class already resolved is returned as it is, and a class that already failed
 * rethrows its stored exception. Failures are logged and stored as invalid under the class's
 * simple name rather than propagated, and the registry is passed along wherever field types are
 * resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using net.zalvevex.wellania.namedpipe.messaging.command.forged;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    internal class ForgedComplexTypeAnnotationParser : AbstractForgedAnnotationParser<
        ForgedComplexTypeRegistry, ForgedComplexTypeAnnotatedScanner, param.ComplexType,
        ForgedCommandInvalidComplexTypeException>
    {
        private static ILogger log = LoggerFactory.GetLogger(
            "net.zalvevex.wellania.namedpipe.messaging.command.forged.ForgedComplexTypeScanner");

        /// <summary>
        /// Neither caught exception escapes. An unknown field type is wrapped in a
        /// ForgedCommandInvalidComplexTypeException, so the registry holds one exception type for
        /// every failed class.
        /// </summary>
        protected override void parse(Type clazz, ForgedComplexTypeRegistry registry)
        {
            try
            {
                getComplexMethodSignaturePart(clazz, registry);
            }
            catch (ForgedCommandInvalidComplexTypeException e)
            {
                log.Error("Error parsing forged complex type: " + clazz, e);
                // The failure is stored under the simple name, the same key that
                // getComplexMethodSignaturePart checks. Any later lookup of this class therefore
                // rethrows e.
                registry.registerInvalid(
                    clazz.Name,
                    e);
            }
            catch (ForgedCommandUnknownTypeException e)
            {
                log.Error("Error parsing forged complex type: " + clazz, e);
                registry.registerInvalid(
                    clazz.Name,
                    new ForgedCommandInvalidComplexTypeException(
                        "Unknown complex type",
                        e));
            }
        }

        protected override ForgedComplexTypeRegistry createRegistry()
        {
            return new ForgedComplexTypeRegistry();
        }

        protected override param.ComplexType getComplexMethodSignaturePart(
            Type clazz,
            ForgedComplexTypeRegistry complexTypeRegistry)
        {
            param.ComplexType result;
            // The checks run in order: a registered result wins, then a recorded failure. Classes
            // without ForgedComplexType go to handleUnknownComplexType and are not registered
            // here.
            if (complexTypeRegistry.contains(clazz))
                result = complexTypeRegistry.get(clazz);
            else if (complexTypeRegistry.containsInvalid(clazz.Name))
                throw complexTypeRegistry.getInvalid(clazz.Name);
            else if (!Attribute.IsDefined(clazz, typeof(ForgedComplexType)))
                return handleUnknownComplexType(clazz);
            else
            {
                var fields = new List<param.ComplexTypeField>();
                // Collects the serialized names given out so far, so that two fields can never map
                // to the same data key.
                var usedNames = new List<String>();
                // Covers fields of the class and of every base type. Fields without
                // ForgedComplexElement are skipped.
                foreach (var field in getDeclaredFieldsRecursive(clazz))
                {
                    if (Attribute.IsDefined(field, typeof(ForgedComplexElement)))
                    {
                        var annotation =
                            (ForgedComplexElement) Attribute.GetCustomAttribute(field, typeof(ForgedComplexElement));
                        var fieldClazz = field.FieldType;
                        var genericFieldClazz = getGenericClass(fieldClazz);
                        var name = getComplexTypeFieldName(
                            clazz,
                            field,
                            annotation,
                            usedNames);
                        // The registry is handed on for resolving the field's own type.
                        param.MethodSignaturePart methodSignaturePart =
                            getMethodSignaturePart(fieldClazz, genericFieldClazz, name, complexTypeRegistry);
                        fields.Add(new param.ComplexTypeField(field, methodSignaturePart));
                    }
                }

                // A type with no annotated elements is rejected, so every ComplexType registered
                // here has at least one field.
                if (fields.Count <= 0)
                    throw new ForgedCommandInvalidComplexTypeException(
                        "Forged complex type " + clazz + " has no fields annotated with @ForgedComplexElement");

                result = new param.ComplexType(clazz, fields.ToArray());
                // Registration happens only after every field has resolved. A throw above leaves
                // nothing registered for this class.
                complexTypeRegistry.register(result);
            }

            return result;
        }

        /// <summary>
        /// Collects the non-public instance fields declared on clazz, then on each base type up to
        /// object, with derived-class fields first. For B : A the list is B's fields followed by
        /// A's. DeclaredOnly keeps inherited fields from being listed twice.
        /// </summary>
        private List<FieldInfo> getDeclaredFieldsRecursive(Type clazz)
        {
            var result = new List<FieldInfo>();
            foreach (var field in clazz.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                result.Add(field);

            if (clazz.BaseType != null)
            {
                result.AddRange(getDeclaredFieldsRecursive(clazz.BaseType));
            }

            return result;
        }

        private string getComplexTypeFieldName(
            Type clazz,
            FieldInfo field,
            ForgedComplexElement forgedComplexElement,
            List<string> usedNames)
        {
            // The attribute's Name is used unless it equals UNASSIGNED_NAME; in that case the
            // field's own name is used. For example, a field named count with no name set yields
            // "count".
            var result = ForgedComplexElement.UNASSIGNED_NAME.Equals(forgedComplexElement.Name)
                ? field.Name
                : forgedComplexElement.Name;
            if (result == null || result.Length <= 0)
            {
                throw new ForgedCommandInvalidComplexTypeException(
                    "Forged complex type " + clazz + " field " + field.Name +
                    " must specify a name using @ForgedComplexElement that is at least 1 character long");
            }

            // Uniqueness is checked against every field collected so far, base-class fields
            // included, using an exact string comparison.
            if (usedNames.Contains(result))
            {
                throw new ForgedCommandInvalidComplexTypeException(
                    "Forged complex type " + clazz + " field " + field.Name +
                    " must specify a name using @ForgedComplexElement that is unique within the complex type");
            }

            // Adding to the caller's list is what lets later fields detect this name as a
            // duplicate.
            usedNames.Add(result);

            return result;
        }
    }
}

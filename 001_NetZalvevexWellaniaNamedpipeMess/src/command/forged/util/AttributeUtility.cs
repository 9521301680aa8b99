/*
 * Finds every loaded type that carries a given attribute by walking the assemblies of the current
 * AppDomain and testing each of their types. Errors are logged and not rethrown, so callers always
 * receive a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using net.zalvevex.wellania.namedpipe.messaging.logging;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.util
{
    public class AttributeUtility
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(AttributeUtility));

        public static IEnumerable<Type> findAllClassesWithAnnotation(Type attribute)
        {
            var result = new List<Type>();


            try
            {
                // Assemblies are compared by simple name only, without version or public key.
                string definedIn = attribute.Assembly.GetName().Name;

                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Exclude system libraries
                    if (assembly.GlobalAssemblyCache)
                        continue;

                    // Only scan assemblies that define or reference the attribute's assembly
                    if (assembly.GetName().Name != definedIn && !assembly.GetReferencedAssemblies().Any(referenced => referenced.Name == definedIn))
                        continue;

                    // GetTypes can throw ReflectionTypeLoadException when a type fails to load.
                    // The catch sits outside both loops, so any exception stops the whole scan.
                    foreach (Type type in assembly.GetTypes())
                    {
                        if (Attribute.IsDefined(type, attribute))
                        {
                            result.Add(type);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (ex is ReflectionTypeLoadException)
                {
                    var typeLoadException = ex as ReflectionTypeLoadException;
                    log.Error("Error scanning for forged command attributes. Listing ReflectionTypeLoadExceptions");
                    // Each loader exception is logged separately, between start and end markers.
                    foreach (var loaderException in typeLoadException.LoaderExceptions)
                    {
                        log.Error("ReflectionTypeLoadException", loaderException);
                    }
                    log.Error("End of ReflectionTypeLoadExceptions list");
                }
                else
                {
                    log.Error("Error scanning for forged command attributes", ex);    
                }
      
            }


            // After an error, the types found before it are still returned. An empty list can mean
            // either that none were found or that the scan failed early.
            return result;

        }
    }
}

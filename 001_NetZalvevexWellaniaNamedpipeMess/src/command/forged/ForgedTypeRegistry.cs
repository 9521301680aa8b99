using Exception = System.Exception;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    using System.Collections.Generic;

    /// <summary>
    /// ForgedTypeRegistry -- Registry for ForgedTypes, used in building up forged commands.
    /// </summary>
    public interface ForgedTypeRegistry<T, E> where E : Exception where T : ForgedType
    {
        void register(T forged);
        /// <summary>
        /// Keyed by name, since a type that failed to parse has no registered entry.
        /// </summary>
        void registerInvalid(string name, E e);
        bool contains(System.Type clazz);
        bool containsInvalid(string name);
        /// <summary>
        /// Lookup by class covers valid entries only; use getInvalid for failures.
        /// </summary>
        T get(System.Type clazz);
        List<T> getAll();
        E getInvalid(string name);
    }
}

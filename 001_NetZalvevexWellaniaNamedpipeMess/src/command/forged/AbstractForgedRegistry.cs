/*
 * Keeps two maps: valid forged objects keyed by their class, and failures keyed by name. Each map
 * refuses a second entry for the same key.
 */
using System;
using System.Collections.Generic;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	public abstract class AbstractForgedRegistry<T, E> : ForgedTypeRegistry<T, E> where T : ForgedType where E : Exception
	{
		private Dictionary<Type, T> forgedObjects;
		private Dictionary<String, E> invalidForgedObjects;

		public AbstractForgedRegistry()
		{
			this.forgedObjects = new Dictionary<Type, T>();
			this.invalidForgedObjects = new Dictionary<String, E>();
		}

		protected abstract String getForgedObjectDescription();

		public void register(T forgedObject)
		{
			// A duplicate throws InvalidOperationException rather than replacing the earlier
			// entry.
			if (forgedObjects.ContainsKey(forgedObject.ForgedClass))
			{
				throw new InvalidOperationException("Cannot register more than one forged " + getForgedObjectDescription() + " for the same class: " + forgedObject.ForgedClass?.ToString());
			}
			forgedObjects.Add(forgedObject.ForgedClass, forgedObject);
		}

		public bool contains(Type clazz)
		{
			return forgedObjects.ContainsKey(clazz);
		}

		public T get(Type clazz)
		{
			// The indexer throws KeyNotFoundException for an unregistered type, so call contains
			// first.
			return forgedObjects[clazz];
		}

		public List<T> getAll()
		{
			// Returns a new list, so callers can change it without touching the registry; its
			// order is not defined.
			return new List<T>(forgedObjects.Values);
		}

		public void registerInvalid(String name, E e)
		{
			if (invalidForgedObjects.ContainsKey(name))
			{
				throw new InvalidOperationException("Cannot register more than one invalid " + getForgedObjectDescription() + " for the same class: " + name);
			}

			invalidForgedObjects.Add(name, e);
		}

		public bool containsInvalid(String name)
		{
			return invalidForgedObjects.ContainsKey(name);
		}

		public E getInvalid(String name)
		{
			// Like get, this throws for an unknown name; check containsInvalid first, as the
			// factories do.
			return invalidForgedObjects[name];
		}
	}

}

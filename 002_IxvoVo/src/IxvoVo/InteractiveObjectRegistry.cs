/*
 * Keeps a process-wide map from string keys to interactive objects, guarded by locking the
 * dictionary itself. Objects are removed again by key suffix. Removal also drops a matching entry
 * from the interaction manager's ice-finish material list, so that list does not keep pointing at
 * an object that has left the map.
 */
using Assets.IxvoVo.Scripts;

namespace IxvoVo
{
    public class InteractiveObjectRegistry
    {

        internal static System.Collections.Generic.Dictionary<string, IxvoVo.InteractiveObject> interactiveObjects = new System.Collections.Generic.Dictionary<string, InteractiveObject>();

        public static void registerInteractiveObject(string key, InteractiveObject interactiveObject)
        {
            lock (interactiveObjects)
            {
                // Registering a key that is already present replaces its object, because
                // Dictionary.Add would throw on a duplicate key.
                if (interactiveObjects.ContainsKey(key))
                {
                    interactiveObjects.Remove(key);

                }
                interactiveObjects.Add(key, interactiveObject);
            }
        }

        public static void unregisterInteractiveObject(string id)
        {
            // Matching keys are collected first, because removing from the dictionary while
            // enumerating its Keys would throw.
            System.Collections.Generic.List<string> keysToRemove = new System.Collections.Generic.List<string>();
            lock (interactiveObjects)
            {
                foreach (var key in interactiveObjects.Keys)
                {
                    // This is a suffix match, so one id can remove several keys. A null id becomes
                    // the empty string, which every key ends with, so every entry is removed.
                    if (key.EndsWith(id ?? ""))
                    {
                        keysToRemove.Add(key);
                    }
                }
                foreach (var key in keysToRemove)
                {
                    removeInteractiveObjectFromFinishes(interactiveObjects[key]);
                    interactiveObjects.Remove(key);
                }
            }
        }

        internal static void removeInteractiveObjectFromFinishes(InteractiveObject interactiveObject)
        {
            lock (UserInteractionManager.Instance.IceFinishMaterials)
            {
                // Scans from the end and stops at the first hit, so each call removes only one
                // entry, the highest-indexed one that matches.
                for (int i = UserInteractionManager.Instance.IceFinishMaterials.Count - 1; i >= 0; i--)
                {
                    if (UserInteractionManager.Instance.IceFinishMaterials[i].interactiveObject == interactiveObject)
                    {
                        UserInteractionManager.Instance.IceFinishMaterials.RemoveAt(i);
                        break;
                    }
                }
            }
        }

    }
}

/*
 * Scene-wide MonoBehaviour that registers tweaker tool sets and looks them up by runtime type or
 * by ID. Awake publishes the static Instance and registers the always-present gripTweakerToolSet
 * in both dictionaries. That tool set must therefore be assigned before Awake runs. Update keeps
 * searching the scene each frame until it finds an EntityManager. Lookups never create anything:
 * an unknown type or ID throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo.Tweakers {

    /// <summary>
    /// Manager for tweakers in IxvoVo. Can be used to create and manipulate tweaker tool sets, 
    /// when a client is performing some sort of tweaking behavior.
    /// </summary>
    public class TweakerManager : MonoBehaviour {

        /// <summary>
        /// Pairs a type string with a prefab transform.
        /// </summary>
        public class TypeToPrefabMap {
            public string type;
            public Transform prefab;
        }

        public static TweakerManager Instance { get; set; }

        public EntityManager EntityManager {
            get { return _entityManager; }
        }

		EntityManager _entityManager;

		/// <summary>
		/// For internal IxvoVo use only, because of some initialization order issues in 
		/// always-on scene.
		/// </summary>
		private void Awake() {
			Instance = this;
			// Registered under its runtime type from GetType(), so a subclass instance is found
			// only by that subclass type. The dictionaries exist already, because field
			// initializers run before Awake.
			tweakerToolSetsByType[this.gripTweakerToolSet.GetType()] = this.gripTweakerToolSet;
			tweakerToolSetsById[this.gripTweakerToolSet.Id] = this.gripTweakerToolSet;
		}
		
		void Update() {
			// Searches the scene every frame until an EntityManager is found, then stops; until
			// then the EntityManager property returns null.
			if (_entityManager == null ) {
				_entityManager = FindObjectOfType<EntityManager>();
			}
		}

        Dictionary<long, TweakerToolSet> tweakerToolSetsById = new Dictionary<long, TweakerToolSet>();
        Dictionary<Type, TweakerToolSet> tweakerToolSetsByType = new Dictionary<Type, TweakerToolSet>();

        /// <summary>
        /// Grip tweaker toolset that is always present in the scene.
        /// </summary>
        public GripTweakerToolSet gripTweakerToolSet;

        /// <summary>
        /// Returns the registered tweaker tool set of the given type.
        /// </summary>
        public TweakerToolSet FindOrCreateTweakerToolSet(Type toolSetType) {
            // Despite the name, only looks up; a type never registered throws
            // KeyNotFoundException.
            return tweakerToolSetsByType[toolSetType];
        }
        
        /// <summary>
        /// Find a tweakerToolSet with a given ID, could be the grip
        /// </summary>
        public TweakerToolSet GetTweakerToolSet(long id) {
            return tweakerToolSetsById[id];
        }

        System.Random rand = new System.Random();
    }
}

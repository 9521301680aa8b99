/*
 * Makes this device both a BLE peripheral and a central so it can find nearby players in the same
 * experience. initialize advertises a name built from the experience code and this player's id
 * under ICE_SERVICE. Update restarts a scan for that service every Timeout seconds and keeps one
 * IxvoVoBluetoothDevice per identifier in _scannedItems. Each scan result feeds a rolling RSSI
 * average, and a strong enough average can trigger a single mute through VivoxVoiceManager. stop
 * tears down advertising and the plugin and clears the table, and initialize waits for that
 * teardown before starting again.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Threading;
using UnityEngine.UI;
using IxvoVo.Multiplayer;

namespace IxvoVo {
	public class BluetoothManager : MonoBehaviour {
		public static BluetoothManager Instance;

		public const string ICE_CHARACTERISTIC = "d8559a8c-b5ec-11e8-96f8-529269fb1459";
		public const string ICE_SERVICE = "a9050e46-b79c-11e8-96f8-529269fb1459";

		/// <summary>
		/// Record for one peer, keyed by identifier in _scannedItems and built from the split
		/// advertised name, where tokens[1] is the experience code and tokens[2] is the identifier.
		/// </summary>
		public class IxvoVoBluetoothDevice {
			public string address;
			public int experienceCode;
			public long identifier;
			public int proximityCluster = -1;
			/// <summary>
			/// Ring buffer of the last 100 readings. Slots start at 0, so early averages are pulled
			/// toward 0.
			/// </summary>
			private double[] rssiValues = new double[100];
			private int currentIndex = 0;
			internal double rssiAverage;
			internal float low, high;
			private long countSamples = 0;
			public bool hasBeenMuted = false;
			public bool autoMuteState = false;

			public IxvoVoBluetoothDevice(string address, string[] tokens) {
				this.address = address;
				this.experienceCode = int.Parse(tokens[1]);
				this.identifier = long.Parse(tokens[2]);
			}

			/// <summary>
			/// Fires at most once until resetDevice clears hasBeenMuted. It needs more than 200
			/// samples, so the buffer holds only real readings, plus an average above -60, a known
			/// player and autoMuteState set.
			/// </summary>
			internal void potentiallyMute() {
				if (!hasBeenMuted && this.countSamples > 200 && this.rssiAverage > -60) {
					Player player = MultiplayerManager.Instance.GetPlayer(identifier);
					if (player != null && autoMuteState) {
					   Debug.Log("BT Muting player: " + rssiAverage + " " + player.playerDescription.uniqueId + " " + player.playerDescription.identifier);
						hasBeenMuted = true;
						if (VivoxVoiceManager.Instance != null) {
							VivoxVoiceManager.Instance.MuteOrUnmutePositionalPlayer(player);
						}
					}
				}
			}

			public void updateProximityCluster(string[] tokens) {
				proximityCluster = int.Parse(tokens[3]);
			}

			/// <summary>
			/// Writes into the ring buffer, then recomputes average, low and high over all 100
			/// slots. Example: a first sample of -70 gives an average of -0.7, low -70 and high 0,
			/// because the other 99 slots are still 0.
			/// </summary>
			internal float addRssiValue(float newValue) {
				this.countSamples++;
				this.rssiValues[this.currentIndex] = newValue;
				currentIndex = (currentIndex + 1) % this.rssiValues.Length;
				double accumulator = 0.0;
				low = float.PositiveInfinity;
				high = float.NegativeInfinity;
				for (int i = 0; i < rssiValues.Length; i++) {
					accumulator += rssiValues[i];
					if (low > rssiValues[i])
						low = (float) rssiValues[i];
					if (high < rssiValues[i])
						high = (float) rssiValues[i];
				}
				accumulator /= rssiValues.Length;
				this.rssiAverage = accumulator;
				return (float) rssiAverage;
			}
		}

		/// <summary>
		/// Does nothing unless initialize ran. The steps chain through callbacks (stop advertising,
		/// then deinitialize, then clear devices and reset both flags), so stopping stays true
		/// until the plugin reports it is done.
		/// </summary>
		public void stop() {
			if (!initialized)
				return;
			stopping = true;
			Debug.Log("Stopping BLUETOOTH");
			BluetoothLEHardwareInterface.StopAdvertising(() => {
				Debug.Log("Stopping BLUETOOTH - advertise stopped");
				BluetoothLEHardwareInterface.DeInitialize(() => {
					Debug.Log("Stopping BLUETOOTH - deinitialized");
					lock(_scannedItems) {
						_scannedItems.Clear();
					}
					initialized = false;
					stopping = false;
				});
			});
		}

		private void Awake() {
			Debug.Log(gameObject.name + " Awake (1 of 2).");
			Instance = this;
			// Created here so the lock target exists before any scan callback or lookup runs.
			_scannedItems = new Dictionary<long, IxvoVoBluetoothDevice>();
			Debug.Log(gameObject.name + " Awake (2 of 2).");
		}

		private void Start() {
			Debug.Log(gameObject.name + " Started (1 of 2)");
			BluetoothLEHardwareInterface.BluetoothEnable(true);
			localIPAddress = IxvoVo.Multiplayer.MultiplayerManager.Instance.getLocalIP();
			Debug.Log(gameObject.name + " Started (2 of 2)");
		}

		internal Thread joinerThread = null;

		public void initialize() {
			// Blocks the calling thread in 100 ms steps until a pending stop has finished its
			// callbacks.
			while (stopping)
				Thread.Sleep(100);
			if (initialized) {
				Debug.Log("Can't initialize again without stopping.");
				return;
			}
			Debug.Log("Going to initialize Bluetooth as peripheral and central.");
			initialized = true;
			// The second callback runs once the plugin is ready. It restarts the scan countdown
			// and advertises a name like "IR 7 12345", which has the three space-separated tokens
			// the scan in Update expects.
			script = BluetoothLEHardwareInterface.Initialize(true, true, () => {
			}, () => {
				_timeout = Timeout;
	
				string peripheralName = "IR " + Settings.ExperienceCode + " " + MultiplayerManager.Instance.getUniqueSelfId();
				Debug.Log("Initializing Peripheral Name: " + peripheralName);
				BluetoothLEHardwareInterface.PeripheralName(peripheralName);
				BluetoothLEHardwareInterface.CreateCharacteristic(
					ICE_CHARACTERISTIC,
					BluetoothLEHardwareInterface.CBCharacteristicProperties.CBCharacteristicPropertyRead,
					BluetoothLEHardwareInterface.CBAttributePermissions.CBAttributePermissionsReadable,
					null,
					0,
					null
				);
	
				BluetoothLEHardwareInterface.CreateService(ICE_SERVICE, true,
					(string serviceUUID) => {
						BluetoothLEHardwareInterface.StartAdvertising(() => {
							Debug.Log("BLE advertising started.");
						});
					}
				);
			}, (string error) => {
				BluetoothLEHardwareInterface.Log("Error: " + error);
				if (error.Contains("Bluetooth LE Not Enabled")) {
					BluetoothLEHardwareInterface.BluetoothEnable(true);
				}
			});
		}
		
		/// <summary>
		/// Latest rolling average from whichever device reported last, not a per-device value.
		/// </summary>
		public float rssiValue;

		float Timeout = 1;
		float _timeout;
		Dictionary<long, IxvoVoBluetoothDevice> _scannedItems;
		string localIPAddress = "";

		private bool initialized, stopping = false;
		BluetoothDeviceScript script;

		public IxvoVoBluetoothDevice getBluetoothDevice(long id) {
			lock (_scannedItems) {
				if (_scannedItems.ContainsKey(id))
					return _scannedItems[id];
			}
			return null;
		}

		internal void resetDevice(long id) {
			lock (_scannedItems) {
				if (_scannedItems.ContainsKey(id))
					_scannedItems[id].hasBeenMuted = false;
				
			}
		}

		/// <summary>
		/// Every Timeout seconds the scan is stopped and restarted for ICE_SERVICE only. A name
		/// must have exactly three tokens, a numeric experience code equal to
		/// Settings.ExperienceCode and a numeric identifier; anything else is dropped.
		/// </summary>
		private void Update() {
			_timeout -= Time.deltaTime;
			if (_timeout <= 0f) {
				_timeout = Timeout;
				BluetoothLEHardwareInterface.StopScan();
				BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(new string[] { ICE_SERVICE }, null, (address, name, rssi, bytes) => {
					string[] tokens = name.Split(' ');
					if (tokens.Length != 3)
						return;
					int experienceCode = -1;
					if (!int.TryParse(tokens[1], out experienceCode))
						return;
					if (experienceCode != Settings.ExperienceCode)
						return;
					long identifier = -1;
					if (!long.TryParse(tokens[2], out identifier))
						return;
					// Held while reading and updating the shared table, which getBluetoothDevice,
					// resetDevice and stop also lock.
					lock (_scannedItems) {
						IxvoVoBluetoothDevice deviceData = null;
						if (_scannedItems.ContainsKey(identifier)) {
							deviceData = _scannedItems[identifier];
						}
						else {
							// A first sighting creates the record and enables auto-muting for it.
							_scannedItems[identifier] = new IxvoVoBluetoothDevice(address, tokens);
							deviceData = _scannedItems[identifier];
							deviceData.autoMuteState = true;
						}
						rssiValue = deviceData.addRssiValue(rssi);
						deviceData.potentiallyMute();
					}
				}, true, true, 255);
			}
		}
	}
}

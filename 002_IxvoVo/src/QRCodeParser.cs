/*
 * Parses a semicolon-separated connection string into a QRCodeData, with five leading fields
 * followed by one colon-separated host entry per remaining segment. ParseQRDataString first calls
 * IsValidIxvoVoConnectionString, which checks every host segment for at least six parts and valid
 * ports in parts 3 and 5, so the later Int32.Parse calls there cannot throw.
 */
using System;
using System.Collections.Generic;
using System.Net;

using IxvoVo;

	public class QRCodeParser
	{

		private const int IDENTIFIER_INDEX = 0; 
		private const int SAMURAI_VERSION_INDEX = 1; 
		private const int PIN_INDEX = 2; 
		private const int CLIENT_CALIBRATION_MODE_INDEX = 3; 
		private const int CLIENT_VIEW_MODE_INDEX = 4; 
		private const int POSSIBLE_HOSTS_START_INDEX = 5; 

		public bool IsValidIxvoVoConnectionString (ref string data) 
		{
			if (data == null)
			{
				return false;
			}
			string[] values = data.Split(';');
			// A string with exactly five fields passes and produces an empty PossibleHosts list.
			if (values.Length < POSSIBLE_HOSTS_START_INDEX)
			{
				return false;
			}
			for (int i = POSSIBLE_HOSTS_START_INDEX; i < values.Length; i++)
			{
				string[] possibleHost = values[i].Split(':');
				// For example, "tcp:svc:hostA:4000:relayB:5000" splits into six parts, with the
				// client port at index 3 and the other port at index 5.
				if (possibleHost.Length < 6)
				{
					return false;
				}
				if (!IsValidPort(possibleHost[3]) || !IsValidPort(possibleHost[5]))
				{
					return false;
				}
			}
			return true;
		}

		private static bool IsValidPort (string value)
		{
			int port;
			// Non-numeric text fails TryParse, and numbers outside 0 to 65535 fail the range
			// check.
			return Int32.TryParse(value, out port) && port >= IPEndPoint.MinPort && port <= IPEndPoint.MaxPort;
		}

		public QRCodeData ParseQRDataString (ref string data) 
		{
			if (!IsValidIxvoVoConnectionString(ref data))
			{
				throw new FormatException("Malformed connection string");
			}
			QRCodeData QRValues = new QRCodeData ();
			string[] values = data.Split(';'); 

			QRValues.Identifier = values[IDENTIFIER_INDEX]; 
			QRValues.ProtocolVersion = values[SAMURAI_VERSION_INDEX]; 
			QRValues.Pin = values[PIN_INDEX]; 
			QRValues.ClientCalibrationMode = values[CLIENT_CALIBRATION_MODE_INDEX]; 
			QRValues.ClientViewMode = values[CLIENT_VIEW_MODE_INDEX]; 

			List<ConnectionDetail> possibleHostsList = new List<ConnectionDetail>();
			for (int i = POSSIBLE_HOSTS_START_INDEX; i < values.Length; i++) 
			{
				string[] possibleHost = values [i].Split(':'); 
				ConnectionDetail detail = new ConnectionDetail ();
				detail.transportType = possibleHost[0];
				detail.clientServiceName = possibleHost[1];
				detail.clientHost = possibleHost[2];
				detail.clientPort = Int32.Parse(possibleHost[3]);
				detail.iceFlurryHost = possibleHost[4];
				detail.iceFlurryPort = Int32.Parse(possibleHost[5]);

				// The context path is read only for "web_socket" entries with exactly seven parts;
				// any parts beyond the sixth are otherwise ignored.
				if ("web_socket".Equals(detail.transportType) && possibleHost.Length == 7)
				{
					detail.clientContextPath = possibleHost[6];
				}
				possibleHostsList.Add(detail);
			}
			QRValues.PossibleHosts = possibleHostsList;
			return QRValues;
		}


		public class QRCodeData 
		{
			public string Identifier {get; set;}
			public string ProtocolVersion {get; set;}
			public string Pin {get; set;}
			public string ClientCalibrationMode {get; set;}
			public string ClientViewMode {get; set;}
			public List<ConnectionDetail> PossibleHosts {get; set;}
		}
	}

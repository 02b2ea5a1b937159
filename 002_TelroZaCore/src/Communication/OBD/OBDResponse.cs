/*
 * Wraps one OBD reply: the constructor stores the protocol element and raw bytes, and has the
 * element parse the bytes into Items. Most properties read through to the element's command;
 * FamilyCode prefers the raw data.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace TelroZa.Core.Communication.OBD
{
	public class OBDResponse : INotifyPropertyChanged
	{
		public byte[] RawData;

		public OBDProtocolElement protocolElement;

		public string Name
		{
			get
			{
				return this.protocolElement.Command.Name;
			}
		}

		public OBDCommandFamily FamilyCode
		{
			get
			{
				byte[] rawData = this.RawData;
				OBDCommandFamily result;
				// When data is present, its first byte is cast to the family, so a reply starting
				// 0x41 reports 0x41; null or empty data falls back to the command's family.
				if (rawData != null && rawData.Length != 0)
				{
					result = (OBDCommandFamily)this.RawData[0];
				}
				else
				{
					result = this.protocolElement.Command.FamilyCode;
				}
				return result;
			}
		}

		public byte CommandCode
		{
			get
			{
				return this.protocolElement.Command.CommandCode;
			}
		}

		public string CommandCodeDisplay
		{
			get
			{
				return this.protocolElement.Command.CommandCodeDisplay;
			}
		}

		public string ItemsAsText
		{
			get
			{
				string text = "";
				// Every pair gets a trailing space, so two items give "A=1 B=2 ".
				foreach (ResponseItem responseItem in this.Items)
				{
					text = string.Concat(new string[]
					{
						text,
						responseItem.Name,
						"=",
						responseItem.Val,
						" "
					});
				}
				return text;
			}
		}

		public IList<ResponseItem> Items { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

        public OBDResponse(OBDProtocolElement element, byte[] data)
        {
            protocolElement = element;
            Items = element.getResponseItems(data);
            RawData = data;
            NotifyPropertyChanged("Items");
        }

        protected void NotifyPropertyChanged(string propName)
        {
            // Raising is skipped when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}

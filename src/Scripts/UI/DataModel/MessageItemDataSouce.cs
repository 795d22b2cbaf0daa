/*
 * Converts inbox message entries into shop-style list entries of kind Message, so the shop list
 * view can display messages.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MessageItemDataSouce : ShopItemDataSouce
{
    public MessageItemDataSouce()
    {
    }

    public void ImportDataFromMessage(List<HCMessagesEntry> source)
    {
        foreach (var entry in source)
        {
			var item = new ShopItemDataEntry ();

			item.EntryType = ShopItemDataKind.Message;
			item.Title = entry.Title;
			// Abstract repeats the title.
			item.Abstract = entry.Title;

			item.MessageBegin = UnixEpochTimeLogic.CreateDateTime(entry.CreatedAt).ToString("yyyy/MM/dd");
			item.Descripion = entry.Body;
			
			if (!string.IsNullOrEmpty(entry.Header))
			{
				// Header is comma-separated: icon, then an optional formula and amount. For
				// example, "a,b" sets the icon and formula and leaves the amount unset.
				var content = entry.Header.Split(',');
				item.HeaderIcon = content[0];
				if (content.Length > 1)
				{
					item.Formula = content[1]; 
				}
				if (content.Length > 2)
				{
				item.AnountString = content[2];
				}
			}

			Add( item );
      
        }
    }
}

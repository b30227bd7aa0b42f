/*
 * Fills a list with one entry per drop of a job queue. Clicking any entry collects from a
 * producer, or claims every drop otherwise. It then rebuilds the list and closes the factory
 * window.
 */
using System;
using System.Linq;

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

using UnityEngine;
using UnityEngine.EventSystems;

public class DropPanel : MonoBehaviour
{
	public GUIList DropItemsList;

	public void Init(ComponentJobQueueData jobData)
	{
		DropItemsList.Clear();
		if (jobData.GotDrop())
		{
			EntityDrop[] arr = jobData.GetDrop();
			int index = 0;
			foreach (EntityDrop item in arr)
			{
				DropPanelItem dropPanelItem = (DropPanelItem)DropItemsList.getElement(index, true);
				dropPanelItem.Init(item.ID, item.Count, new System.Action(click));

                // The local function captures jobData, so every entry runs the same collect-all
                // action whichever item is clicked.
                void click()
                {
                    if (jobData.Entity is EntityProducer)
					{
						(jobData.Entity as EntityProducer).TryCollect(null);
					}
					else
					{
						jobData.ClaimDropAll(true, null, DisplayType.Normal);
					}
					Init(jobData);

					GUIManager.Instance.GetWindow<UIFactory>().Close();
				}


				index++;
			}


		}
	}
}

/*
 * Button that shows a loaded file's texture and hands that same file to BannerRouter when clicked;
 * init must run before the first click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Networking;

public class BannerButton : Button
{

	private LoadedFile myFile;
    public RawImage img;
	public BannerButton()
	{
	}
	public void init(LoadedFile pFile)
	{
		myFile = pFile;
        if(img == null)
        {
            img = this.GetComponent<RawImage>();
            if(img == null)
            {
                // Falls back to the first RawImage among the children, including inactive ones.
                img = this.GetComponentsInChildren<RawImage>(true)[0];
            }
        }
        img.texture = myFile.asTexture;
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		BannerRouter.click (myFile);

	}

}

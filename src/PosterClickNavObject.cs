/*
 * Labels the click target with its poster's number at Start.
 */
using UnityEngine;

public class PosterClickNavObject : ClickNavObject
{
	public NetworkedPDFPosterScript myPosterScript;


	private void Start()
	{
		message = "Poster " + myPosterScript.posterNum;
	}


}

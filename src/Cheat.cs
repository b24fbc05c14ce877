/*
 * Activates the cheat canvas on the eleventh click made within three seconds of the first click.
 */
using UnityEngine;

public class Cheat : MonoBehaviour
{
  public GameObject canvasCheat;
  private int count = 0;

  public void ResetCount () {
		count = 0;
	}

	public void OnClickCheat (){
			count++;
			if (count == 1) {
				Invoke("ResetCount", 3);
			}
			if (count > 10) {
				count = 0;
        canvasCheat.SetActive(true);
			}
	}
}

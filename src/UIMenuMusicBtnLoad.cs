using UnityEngine;

public class UIMenuMusicBtnLoad : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // A missing key counts as 1, so music starts switched on.
        GetComponent<UnityEngine.UI.Toggle>().isOn = PlayerPrefs.GetInt("MainMenuMusic",1) == 1;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

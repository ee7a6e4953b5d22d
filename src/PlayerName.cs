using UnityEngine;
using UnityEngine.UI;

public class PlayerName : MonoBehaviour
{
    [SerializeField] private InputField nameInput = null;

    public static string prefsKey = "PlayerName";

    /*
     * If we have previous name, put it back in the name box
     */
    private void Start()
    {
        // Empty is the same as nothing saved, so a blank name never overwrites the box's default
        // text.
        if (PlayerPrefs.GetString(prefsKey, string.Empty) != string.Empty)
        {
            nameInput.text = PlayerPrefs.GetString(prefsKey);
        }
    }

    /*
     * Called when user submits own name
     */
    public void OnTextUpdated()
    {
        // Saved under the key LobbyController reads to send the name; if the key is missing, "New
        // Player" is used.
        PlayerPrefs.SetString(prefsKey, nameInput.text);
    }
}

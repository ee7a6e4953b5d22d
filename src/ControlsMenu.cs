/*
 * Shows one controls image at a time, lets buttons step forward or back through a set of sprites
 * with wraparound, and returns to the scene at build index 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ControlsMenu : MonoBehaviour
{
    [SerializeField]
    private Image controlsImage;

    private int currentSpriteIndex;

    [SerializeField]
    private Sprite[] controlsSprites;

    /// <summary>
    /// Starts on the sprite at index 0, so the array must hold at least one sprite or this indexing
    /// fails.
    /// </summary>
    private void Awake()
    {
        controlsImage.sprite = controlsSprites[currentSpriteIndex];
    }

    public void NextButton()
    {
        currentSpriteIndex++;
        if (currentSpriteIndex >= controlsSprites.Length)
        {
            currentSpriteIndex = 0;
        }
        controlsImage.sprite = controlsSprites[currentSpriteIndex];
    }

    public void PreviousButton()
    {
        currentSpriteIndex--;
        if (currentSpriteIndex < 0)
        {
            currentSpriteIndex = controlsSprites.Length - 1;
        }
        controlsImage.sprite = controlsSprites[currentSpriteIndex];
    }

    public void ReturnToMenuButton()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }
}

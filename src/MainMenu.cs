using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Mirror;

public class MainMenu : MonoBehaviour
{
    [SerializeField] private Animator mainAnimator = null;
    [SerializeField] private Animator playAnimator = null;
    [SerializeField] private InputField connectionAddressInput = null;
    /// <summary>
    /// Fills the address box at start and is used unless the player types another address.
    /// </summary>
    [SerializeField] private string defaultAddress = "203.0.113.53";

    private NetworkManagerHUD networkManagerHUD;

    [SerializeField] private AudioSource menuAudio;
    [SerializeField] private UnityEngine.Audio.AudioMixer mainOutput;

    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider masterSlider;
    [SerializeField] private Slider sfxSlider;
    [SerializeField] private Slider voiceSlider;

    float musicVol;
    float sfxVol;
    float voiceVol;
    float masterVol;
    bool musicMute;
    bool sfxMute;
    bool voiceMute;
    bool masterMute;

    private void Awake()
    {
        mainAnimator.gameObject.SetActive(true);
        playAnimator.gameObject.SetActive(false);
    }

    private void Start()
    {
        networkManagerHUD = FindObjectOfType<NetworkManagerHUD>();      //finds the network manager that has the Network Manager HUD component

        connectionAddressInput.text = defaultAddress;

        // Slider limits are in decibels: 0 is full level and -55 is the quietest the slider
        // allows.
        menuAudio.Play();

        musicSlider.maxValue = 0;
        musicSlider.minValue = -55;

        sfxSlider.maxValue = 0;
        sfxSlider.minValue = -55;

        voiceSlider.maxValue = 0;
        voiceSlider.minValue = -55;

        masterSlider.maxValue = 0;
        masterSlider.minValue = -55;
    }

    /// <summary>
    /// Writes every slider to the mixer each frame; a channel muted by the toggles below stays at
    /// -80 dB until it is unmuted.
    /// </summary>
    void Update()
    {
        musicVol = musicSlider.value;
        // Each name must match a parameter exposed on the mixer, or SetFloat will not change
        // anything.
        mainOutput.SetFloat("Music", musicMute ? -80f : musicVol);

        sfxVol = sfxSlider.value;
        mainOutput.SetFloat("SFX", sfxMute ? -80f : sfxVol);

        voiceVol = voiceSlider.value;
        mainOutput.SetFloat("Voice", voiceMute ? -80f : voiceVol);

        masterVol = masterSlider.value;
        mainOutput.SetFloat("Master", masterVol);
    }

    /*
     * Play button is clicked
     */
    public void OnPlayButton()
    {
        StartCoroutine(PlayClicked());
    }

    /*
     * Play was clicked after 0.25s
     */
    private IEnumerator PlayClicked()
    {
        mainAnimator.Play("Main_Fade");                             //anim to fade main menu buttons

        // Gives the fade animation time to play before its object is turned off.
        yield return new WaitForSeconds(0.25f);                     //small delay

        mainAnimator.gameObject.SetActive(false);                   //deactivate main menu

        playAnimator.gameObject.SetActive(true);                    //show play menu
        playAnimator.Play("Play_Show");                             //show anim
    }

    /*
     * Exit button
     */
    public void OnExitButton()
    {
        Application.Quit();                                         //quit program
    }

    public void OnControlsButton()
    {
        SceneManager.LoadScene("Controls");                         //load the controls screen in singleplayer
    }

    /*
     * Connect button is clicked
     */
    public void OnConnectButton()
    {
        networkManagerHUD.ClientConnect(connectionAddressInput.text);           //mirror
    }


    public void OnHostButton()
    {
        networkManagerHUD.StartHost();
    }

    /*
     * Back button clicked
     */
    public void OnBackButton()
    {
        StartCoroutine(BackClicked());
    }

    /*
     * back was clicked after 0.25s
     */
    private IEnumerator BackClicked()
    {
        playAnimator.Play("Play_Fade");

        yield return new WaitForSeconds(0.25f);

        playAnimator.gameObject.SetActive(false);

        mainAnimator.gameObject.SetActive(true);
        mainAnimator.Play("Main_Show");
    }

    public void MuteMusic()
    {
        if (musicMute == false)
        {
            // -80 dB is used as silence; unmuting gives the slider's level back.
            mainOutput.SetFloat("Music", -80f);
            musicMute = true;
        }

        else
        {
            mainOutput.SetFloat("Music", musicSlider.value);
            musicMute = false;
        }
    }

    public void MuteSFX()
    {
        if (sfxMute == false)
        {
            mainOutput.SetFloat("SFX", -80f);
            sfxMute = true;

        }

        else
        {
            mainOutput.SetFloat("SFX", sfxSlider.value);
            sfxMute = false;
        }
    }

    public void MuteVoice()
    {
        if (voiceMute == false)
        {
            mainOutput.SetFloat("Voice", -80f);
            voiceMute = true;
        }

        else
        {
            mainOutput.SetFloat("Voice", voiceSlider.value);
            voiceMute = false;
        }
    }
}

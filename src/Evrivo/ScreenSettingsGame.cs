/*
 * Drives the in-game settings panel: it reads the current audio, video and camera-quality state
 * into three animated toggles and a slider, then writes each user change back. Music and effects
 * are saved to PlayerPrefs and applied to an AudioMixer, while the video flag and quality live in
 * static fields on SmartFoxVideoChat. The static settingsOn flag is raised in Start and lowered by
 * the back and leave actions. Whether a GameManager exists decides whether the panel only hides
 * itself or is destroyed as a screen through RoomController, and whether the video change is also
 * pushed as a room variable.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using DG.Tweening;

namespace Evrivo {
    /// <summary>
    /// Unity component whose public fields are wired in the inspector; gameManager and audioMixer
    /// are used only from the click handlers.
    /// </summary>
    public class ScreenSettingsGame : MonoBehaviour {
        public RectTransform handleMusicToggle;
        public RectTransform handleSfxToggle;
        public RectTransform handleArToggle;
        public Slider cameraSlider;
        public Text cameraText;
        public bool musicIsOn = true;
        public bool sfxIsOn = true;
        public bool arIsOn = true;
        public Sprite spriteToggleOn;
        public Sprite spriteToggleOff;
        public Sprite spriteTrackOn;
        public Sprite spriteTrackOff;
        public GameObject realidadeAumentada;
        public GameObject qualidadeCamera;
        /// <summary>
        /// Set once in Start from whether a GameManager is in the scene; it picks the branch in
        /// OnClickAr, OnClickBack and OnClickComoJogar.
        /// </summary>
        bool inGame;
        public static bool settingsOn;
        public GameObject tutorialPrefab;
        // só do jogo
        public GameManager gameManager;
        public AudioMixer audioMixer;

        private void Awake() {
            // The video and camera-quality groups are shown only when the EvrivoSFS connection
            // reports IsMaster, and are hidden otherwise.
            if(FindObjectOfType<EvrivoSFS>().IsMaster) {
                realidadeAumentada.SetActive(true);
                qualidadeCamera.SetActive(true);
            }
            else {
                realidadeAumentada.SetActive(false);
                qualidadeCamera.SetActive(false);
            }
        }

        public void Start() {
            if(FindObjectOfType<GameManager>()) {
                inGame = true;
            }
            else {
                inGame = false;
            }

            settingsOn = true;

            // The video toggle mirrors the static SmartFoxVideoChat flag rather than a saved
            // preference.
            arIsOn = SmartFoxVideoChat.WC_VIDEO_ENABLED;
            SetToggle(SmartFoxVideoChat.WC_VIDEO_ENABLED, handleArToggle);

            // GetFloat returns 0 for a missing key, so the HasKey check makes a first run count as
            // on; after that, only a stored 1 counts as on.
            musicIsOn = PlayerPrefs.GetFloat("volumeBGM") == 1 || !PlayerPrefs.HasKey("volumeBGM");
            SetToggle(musicIsOn, handleMusicToggle);

            sfxIsOn = PlayerPrefs.GetFloat("volumeSFX") == 1 || !PlayerPrefs.HasKey("volumeSFX");
            SetToggle(sfxIsOn, handleSfxToggle);

            // Maps quality 40, 60 and 80 to slider steps 0, 1 and 2; any other value leaves the
            // slider where it was.
            switch(SmartFoxVideoChat.WC_QUALITY) {
                case 40:
                    cameraSlider.value = 0;
                    break;
                case 60:
                    cameraSlider.value = 1;
                    break;
                case 80:
                    cameraSlider.value = 2;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Slides the handle to x = -50 (off) or x = 50 (on) over 0.2 s and swaps the handle and
        /// track sprites, so the handle's parent must carry an Image. A click sound plays on every
        /// call, including the three calls from Start.
        /// </summary>
        public void SetToggle(bool isOn, RectTransform handleToggle) {
            AudioManager.PlayClick();
            if(!isOn) {
                handleToggle.DOLocalMoveX(-50, 0.2f);
                handleToggle.GetComponent<Image>().sprite = spriteToggleOff;
                handleToggle.parent.GetComponent<Image>().sprite = spriteTrackOff;
            }
            else {
                handleToggle.DOLocalMoveX(50, 0.2f);
                handleToggle.GetComponent<Image>().sprite = spriteToggleOn;
                handleToggle.parent.GetComponent<Image>().sprite = spriteTrackOn;
            }
        }

        public void OnClickMusic() {
            musicIsOn = !musicIsOn;
            // The mixer gets 0 dB when on and -80 dB when off, while PlayerPrefs stores 1 or 0,
            // the values Start reads back.
            audioMixer.SetFloat("volumeBGM", musicIsOn ? 0 : -80);
            PlayerPrefs.SetFloat("volumeBGM", musicIsOn ? 1 : 0);
            SetToggle(musicIsOn, handleMusicToggle);
        }

        public void OnClickSfx() {
            sfxIsOn = !sfxIsOn;
            audioMixer.SetFloat("volumeSFX", sfxIsOn ? 0 : -80);
            PlayerPrefs.SetFloat("volumeSFX", sfxIsOn ? 1 : 0);
            SetToggle(sfxIsOn, handleSfxToggle);
        }

        public void OnClickAr() {
            arIsOn = !arIsOn;
            SetToggle(arIsOn, handleArToggle);
            if(inGame) {
                // During a match, the new value is also sent as the "vc_videoenabled" room
                // variable before the static flag is updated.
                gameManager.SERVER.SetRV("vc_videoenabled", arIsOn);
            }
            SmartFoxVideoChat.WC_VIDEO_ENABLED = arIsOn;
        }

        public void OnClickSliderCamera() {
            AudioManager.PlayClick();
            // The slider value is truncated to an int. Steps 0, 1 and 2 set both the label and
            // quality 40, 60 or 80, and any other step changes nothing.
            switch((int) cameraSlider.value) {
                case 0:
                    cameraText.text = "BAIXA";
                    SmartFoxVideoChat.WC_QUALITY = 40;
                    break;
                case 1:
                    cameraText.text = "MÉDIA";
                    SmartFoxVideoChat.WC_QUALITY = 60;
                    break;
                case 2:
                    cameraText.text = "ALTA";
                    SmartFoxVideoChat.WC_QUALITY = 80;
                    break;
                default:
                    break;
            }
        }

        public void OnClickBack() {
            AudioManager.PlayClick();
            if(inGame) {
                // Inside a match, the panel is only deactivated so it can be shown again;
                // elsewhere, the screen controller removes it.
                gameObject.SetActive(false);
            }
            else {
                RoomController.Instance.DestroyCurrentScreen();
            }
            settingsOn = false;
        }

        public void OnClickComoJogar() {
            AudioManager.PlayClick();
            if(inGame) {
                // Inside a match, the tutorial is spawned under the root of this panel's
                // hierarchy; elsewhere, it is opened as a screen.
                Instantiate(tutorialPrefab, gameObject.transform.root);
            }
            else {
                RoomController.Instance.ChangeScreen("ScreenTutorial", false);
            }
        }

        public void OnClickAbandonarPartida() {
            AudioManager.PlayClick();
            settingsOn = false;
            FindObjectOfType<EvrivoSFS>().ExitRoomRequest();
        }
    }
}

/*
 * Runs one match of a networked game in which one client, the master, streams its gyro attitude
 * and owns item collection, while every client mirrors the camera, items, score, timer and
 * selected arm from room messages and room variables. Start wires the server events and, on the
 * master only, the gyro coroutine and shake listener; OnDestroy unwinds them. Clicks become ray
 * directions sent to the room, and each client fires the active arm when a "c" message arrives.
 * Items from "ci" messages are kept in one list, published as the "items" room variable, which
 * non-master clients rebuild from in phase 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evrivo
{
    public class GameManager : MonoBehaviour
    {
        public Camera mainCamera;

        public List<GameObject> itemsPrefab;

        public Transform cubeGroup;

        public Text textScore, textTimer;

        //ARMS CONTROLLERS
        public ArmController armControllerActive;
        /// <summary>
        /// Controllers indexed by the "currentarm" room variable; Start gives each the main camera
        /// and leaves only the first active.
        /// </summary>
        public List<ArmController> armsController;
        /// <summary>
        /// Filled in Start from the ArmButtom children of footerRoot, one per ArmType; a second
        /// button with the same type makes Add throw.
        /// </summary>
        public Dictionary<ArmType, ArmButtom> armsButton;
        public RectTransform footerRoot;

        /// <summary>
        /// Live items in creation order; CreateItem appends, DestroyItem removes, and lookups by
        /// itemId go through Find.
        /// </summary>
        private List<Item> items = new List<Item>();

        /// <summary>
        /// Seconds between gyro sends; WaitForSeconds cannot wait less than a frame, so at this
        /// value the master sends at most once per frame.
        /// </summary>
        private float rotationSyncInterval = 0.01f;

        public EvrivoSFS SERVER;

        public Animator ketchupEffectAnimator;

        private ShakeDetector shakeDetector;

        public ScreenSettingsGame screenSettingsGame;

        [HideInInspector]
        public bool toggleIsOn = true;
        public GameObject modelLevel3d;
        public GameObject canvasMaster;

        public RectTransform handleModelToggle;

        private Vector3 r = new Vector3(90f, 0f, 0f);

        private int screenshotCounter;
        private bool canTakeScreenshot = true;

        public Image toggleHandle;
        public Image toggleTrack;
        public Sprite spriteToggleOn;
        public Sprite spriteToggleOff;
        public Sprite spriteTrackOn;
        public Sprite spriteTrackOff;

        //MODO DEBUG
        private int count = 0;

        public Image flash;

        public AudioSource screenshotSource;

        public GameObject audioSourcesRoot;

        /// <summary>
        /// Filled in Start from every AudioSource on audioSourcesRoot; the first one also plays the
        /// frenzy clip.
        /// </summary>
        public List<AudioSource> itensSources;


        public AudioClip ketchupSplash;
        public AudioClip bitePotato;
        public AudioClip frenzyCollectClip;
        public AudioClip goodItem;
        public AudioClip badItem;



        private void Start()
        {
            Analytics.Event(Analytics.Events.MatchStarted, String.Empty);
            itensSources = new List<AudioSource>(audioSourcesRoot.GetComponents<AudioSource>());

            // The active controller may not be in armsController, so it gets the camera on its own
            // before the loop covers the rest.
            armControllerActive.gameCamera = mainCamera;
            for (var i = 0; i < armsController.Count; i++)
            {
                armsController[i].gameCamera = mainCamera;
                armsController[i].gameObject.SetActive(false);
            }
            // Requires at least one entry in armsController, or this index throws.
            armsController[0].gameObject.SetActive(true);
            SERVER = FindObjectOfType<EvrivoSFS>();
            // These handlers stay attached until OnDestroy removes them, so a destroyed manager
            // stops receiving server events.
            SERVER.OnReceiveExtension += OnReceiveExtension;
            SERVER.OnRoomVariablesUpdate += OnRoomVariablesUpdate;

            armsButton = new Dictionary<ArmType, ArmButtom>();
            footerRoot.GetComponentsInChildren<ArmButtom>().ToList().ForEach(bt =>
            {
                armsButton.Add(bt.type, bt);
                // Counts come from the room variable "armcount" plus the numeric type; passing
                // false keeps the first refresh from playing a cooldown.
                bt.Refresh(SERVER.GetIntRV("armcount" + (int)bt.type).ToString(), false);
            });
            // Only the master reads its gyro and detects shakes; other clients get rotation and
            // shake through room messages.
            if (SERVER.IsMaster)
            {
                Input.gyro.enabled = true;
                StartCoroutine(RotationSyncRoutine());

                shakeDetector = GetComponent<ShakeDetector>();
                shakeDetector.shakeEvent.AddListener(OnShake);

                canvasMaster.SetActive(true);
            }
            else
            {
                canvasMaster.SetActive(false);
            }
        }

        public void OnShake()
        {
            // Shakes only act while the splat is showing, so further shakes after clearing send
            // nothing.
            if (ketchupEffectAnimator.gameObject.activeInHierarchy)
            {
                ketchupEffectAnimator.SetTrigger("Clear");
                ketchupEffectAnimator.transform.DOScale(0f, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    ketchupEffectAnimator.gameObject.SetActive(false);
                });
                // Other clients run the same clear animation from the "shake" case in
                // OnReceiveExtension.
                SERVER.SendToRoom("shake");
            }
        }

        void OnDestroy()
        {
            WebCamService.StopWebCam();
            SERVER.OnReceiveExtension -= OnReceiveExtension;
            SERVER.OnRoomVariablesUpdate -= OnRoomVariablesUpdate;
            // shakeDetector is only set on the master, so it is null on other clients.
            if (shakeDetector)
            {
                shakeDetector.shakeEvent.RemoveAllListeners();
            }
        }

        void Update()
        {
            // Clicks are ignored until the client is connected and inside a room, since SendClick
            // reads room variables and sends to the room.
            if (!SERVER.IsConnected || SERVER.sfs.JoinedRooms.Count <= 0)
            {
                return;
            }
            CheckClick();
        }

        private void CreateItem(ISFSObject itemObj)
        {
            // The prefab is chosen by the type index "t", so the order of itemsPrefab is the type
            // numbering.
            var obj = Instantiate(itemsPrefab[itemObj.GetInt("t")], cubeGroup);
            // The Item sits below the instantiated object and uses that object's transform as a
            // rotating pivot.
            var item = obj.GetComponentInChildren<Item>();
            item.gameManager = this;
            items.Add(item);
            // FromSFSObject runs straight after Instantiate, before the item's Start, which is why
            // it assigns parent itself.
            item.FromSFSObject(itemObj);
        }

        private void DestroyItem(Item item)
        {
            PlayItemSound(item.type);
            items.Remove(item);
            // Destroying the pivot parent removes the item with it; the sound is chosen first,
            // while the item is still intact.
            Destroy(item.transform.parent.gameObject);
        }

        /// <summary>
        /// Master-only loop with no exit of its own; it ends when the coroutine's object is
        /// destroyed or disabled.
        /// </summary>
        private IEnumerator RotationSyncRoutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(rotationSyncInterval);
                if (!SERVER.IsConnected || SERVER.sfs.JoinedRooms.Count <= 0)
                {
                    // continue still waits the interval on the next pass, so a master without a
                    // room keeps polling without sending.
                    continue;
                }
                var q = Input.gyro.attitude;
                var obj = new SFSObject();
                // Euler angles are sent instead of the quaternion; receivers rebuild it with
                // Quaternion.Euler in the "r" case.
                obj.PutFloat("x", q.eulerAngles.x);
                obj.PutFloat("y", q.eulerAngles.y);
                obj.PutFloat("z", q.eulerAngles.z);
                SERVER.SendToRoom("r", obj, SmartFoxVideoChat.USE_UDP);
                // The master turns its own camera through the same method the other clients use.
                OnReceiveRotation(q);
            }
        }

        public void OnCollect(Item item)
        {
            // Non-master clients never collect, and the Contains check stops an item hit twice,
            // for example by a trigger and by FrenzyCollect, from being handled twice.
            if (!SERVER.IsMaster || !items.Contains(item))
            {
                return;
            }
            DestroyItem(item);
            // After removal the whole remaining list is written to the "items" room variable, so
            // other clients drop the item.
            UpdateRVs("items", items);
            var obj = new SFSObject();
            obj.PutInt("t", (int)item.type);
            // Only the type travels in "i"; the item id is not included.
            SERVER.SendToRoom("i", obj);
        }

        /// <summary>
        /// Serializes each element through ToSFSObject in list order; an empty list gives an empty
        /// array.
        /// </summary>
        private SFSArray ListToSFSArray<T>(List<T> list) where T : ISFSSerializable
        {
            var sfsArray = new SFSArray();
            list.ForEach(obj => sfsArray.AddSFSObject(obj.ToSFSObject()));
            return sfsArray;
        }

        private void UpdateRVs<T>(string name, List<T> list) where T : ISFSSerializable
        {
            UpdateRVs(name, ListToSFSArray(list));
        }

        /// <summary>
        /// Sends one SetRoomVariablesRequest holding a single variable, so each call replaces the
        /// whole previous value.
        /// </summary>
        private void UpdateRVs(string name, SFSArray sfsArray)
        {
            var sfs = SERVER.sfs;
            var rvList = new List<Sfs2X.Entities.Variables.RoomVariable>();
            rvList.Add(new Sfs2X.Entities.Variables.SFSRoomVariable(name, sfsArray));
            sfs.Send(new Sfs2X.Requests.SetRoomVariablesRequest(rvList));
        }

        private void OnReceiveExtension(string message, ISFSObject obj)
        {
            // Dispatches room messages by their short key; unknown keys do nothing.
            switch (message)
            {
                case "u":    //Recebeu update de um item específico
                    try
                    {
                        // Find returns null when no local item has the id, so the next call throws
                        // and the catch logs the id instead of breaking the handler.
                        var item = items.Find(c => c.itemId == obj.GetInt("i"));
                        item.UpdateSpeedX(obj.GetFloat("v"));
                    }
                    catch
                    {
                        Debug.Log("[GameManager.OnReceiveExtension:u] não encontrei item " + obj.GetInt("i"));
                    }

                    break;
                case "r":  //Recebeu rotação
                    OnReceiveRotation(Quaternion.Euler(obj.GetFloat("x"), obj.GetFloat("y"), obj.GetFloat("z")));
                    break;
                case "c":  //Recebeu clique
                    var rayDir = new Vector3(obj.GetFloat("x"), obj.GetFloat("y"), obj.GetFloat("z"));
                    // The "a" flag selects arm index 0 when true and 1 otherwise.
                    armControllerActive.Shoot(rayDir, obj.GetBool("a") ? 0 : 1);
                    if (armControllerActive is SuperArmController)
                    {
                        // A copy is passed because collected items are removed from items while
                        // the coroutine is still walking it.
                        StartCoroutine(FrenzyCollect(items.ToList()));
                    }

                    break;
                case "k":   //Recebeu notificação de splat
                    ketchupEffectAnimator.gameObject.SetActive(true);
                    // The splat scales in to 0.3; the "shake" case or OnShake scales it back to
                    // zero and hides it.
                    ketchupEffectAnimator.transform.DOScale(0.3f, 0.3f);
                    ketchupEffectAnimator.SetTrigger("Splat");
                    break;
                case "shake":   //Recebeu notificação de shake
                    ketchupEffectAnimator.SetTrigger("Clear");
                    ketchupEffectAnimator.transform.DOScale(0f, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
                    {
                        ketchupEffectAnimator.gameObject.SetActive(false);
                    });
                    break;
                case "ci":  //Criar item
                    CreateItem(obj);
                    // After adding the item, this client writes the updated list to the "items"
                    // room variable.
                    UpdateRVs("items", items);
                    break;
            }
        }

        private IEnumerator FrenzyCollect(List<Item> tempItems)
        {
            // Collects chips one at a time, 0.1 s apart; other types are skipped with no wait.
            // Example: NormalChip, Ketchup, SuperChip gives two collects 0.1 s apart and leaves
            // the ketchup.
            foreach (var item in tempItems)
            {
                if (item.type == ItemType.NormalChip || item.type == ItemType.SuperChip)
                {
                    item.Collect();
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }

        private void OnRoomVariablesUpdate(List<string> rvNames)
        {
            rvNames.ForEach(rvName =>
            {
                var rv = SERVER.GetRV(rvName);
                // A name with no current variable is skipped; return leaves only this lambda call,
                // so later names are still handled.
                if (rv == null)
                {
                    return;
                }
                switch (rv.Name)
                {
                    case "vc_videoenabled":
                        {
                            bool value = rv.GetBoolValue();
                            // The 3D model is shown while video is disabled and hidden while it is
                            // enabled.
                            modelLevel3d.SetActive(!value);
                            SetToggle(rv.GetBoolValue());
                            break;
                        }
                    case "score":
                        textScore.text = rv.GetIntValue() + "<size=70><color=white>pts</color></size>";
                        break;
                    case "timer":
                        // Zero or negative timers read "0".
                        textTimer.text = rv.GetIntValue() <= 0 ? "0" : rv.GetIntValue().ToString();
                        break;
                    case "phase":
                        if (rv.GetIntValue() == 2)
                        {
                            // Phase 2 ends the match by loading the EndGame scene; phase 1 is the
                            // only phase in which non-master clients rebuild items.
                            SceneManager.LoadScene("EndGame");
                        }

                        break;
                    case "currentarm":
                        {
                            var newArm = rv.GetIntValue();
                            armControllerActive.HideArms();
                            // The value indexes armsController directly, so it must lie between 0
                            // and Count - 1.
                            armControllerActive = armsController[newArm];
                            armControllerActive.ShowArms();
                            break;
                        }
                    // Each count variable refreshes one button; a drop in the count starts that
                    // button's cooldown.
                    case "armcount1":
                        armsButton[ArmType.Mola].Refresh(rv.GetIntValue().ToString());
                        break;
                    case "armcount2":
                        armsButton[ArmType.Spider].Refresh(rv.GetIntValue().ToString());
                        break;
                    case "armcount3":
                        armsButton[ArmType.Bionico].Refresh(rv.GetIntValue().ToString());
                        break;
                    case "armcount4":
                        armsButton[ArmType.Frenzy].Refresh(rv.GetIntValue().ToString());
                        break;
                    case "items":
                        // The master owns the list, so only non-master clients in phase 1
                        // reconcile against it.
                        if (!SERVER.IsMaster && SERVER.GetIntRV("phase") == 1)
                        {
                            var itemArray = rv.GetSFSArrayValue();
                            var rvItemsId = new List<int>();
                            // Reconciles by id: with local ids 1, 2, 3 and a variable holding 2
                            // and 4, item 2 is updated, 4 is created, and 1 and 3 are destroyed
                            // below.
                            for (var i = 0; i < itemArray.Count; i++)
                            {
                                var itemObj = itemArray.GetSFSObject(i);
                                rvItemsId.Add(itemObj.GetInt("i"));
                                var itemScript = items.Find(c => c.itemId == itemObj.GetInt("i"));
                                if (itemScript)
                                {
                                    itemScript.FromSFSObject(itemObj);
                                }
                                else
                                {
                                    CreateItem(itemObj);
                                }
                            }
                            // Iterates over a copy because DestroyItem removes from items.
                            items.ToList().ForEach(item =>
                            {
                                if (!rvItemsId.Contains(item.itemId))
                                {
                                    DestroyItem(item);
                                }
                            });
                        }
                        break;
                }
            });
        }

        private void OnReceiveRotation(Quaternion q)
        {
            // Order matters: the attitude is set, then flipped 180 degrees about the camera's own
            // z axis, then turned 90 degrees on x and 180 on y in world space; another order gives
            // a different view.
            mainCamera.transform.rotation = q;
            mainCamera.transform.Rotate(0f, 0f, 180f, Space.Self);
            mainCamera.transform.Rotate(90f, 180f, 0f, Space.World);
        }

        private void CheckClick()
        {
            if (Input.GetMouseButtonDown(0))
            {
                SendClick(Input.mousePosition);
            }
        }

        private void SendClick(Vector3 p)
        {
            // Clicks are dropped while the settings screen is open.
            if (ScreenSettingsGame.settingsOn)
            {
                return;
            }
            // Clicks are also dropped while a UI element is selected or while neither arm room
            // variable is true.
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null || (!SERVER.GetBoolRV("leftarm") && !SERVER.GetBoolRV("rightarm")))
            {
                return;
            }
            // Only the ray's world-space direction is sent, so receivers need no screen position.
            p = mainCamera.ScreenPointToRay(p).direction;
            var obj = new SFSObject();
            obj.PutFloat("x", p.x);
            obj.PutFloat("y", p.y);
            obj.PutFloat("z", p.z);
            SERVER.SendToRoom("c", obj);
        }

        public void SetToggle(bool isOn)
        {
            toggleIsOn = isOn;
            // Off slides the handle to local x -50 and on to +50 over 0.2 s, swapping both sprites
            // to match.
            if (!toggleIsOn)
            {
                handleModelToggle.DOLocalMoveX(-50, 0.2f);
                toggleHandle.sprite = spriteToggleOff;
                toggleTrack.sprite = spriteTrackOff;
            }
            else
            {
                handleModelToggle.DOLocalMoveX(50, 0.2f);
                toggleHandle.sprite = spriteToggleOn;
                toggleTrack.sprite = spriteTrackOn;
            }
        }

        public void ResetCount()
        {
            count = 0;
        }

        public void OnClickArms(ArmController newArms)
        {
            // Switching is refused when none of that arm are left, when it is already active, or
            // while either arm is still tweening.
            if (SERVER.GetIntRV("armcount" + (int)newArms.type) <= 0)
            {
                return;
            }
            if (armControllerActive == newArms || armControllerActive.transform.IsTweening() || newArms.transform.IsTweening())
            {
                return;
            }

            AudioManager.PlayClick();
            var obj = new SFSObject();
            obj.PutInt("a", (int)newArms.type);
            // Only a request is sent here; the active arm changes when the "currentarm" room
            // variable arrives.
            SERVER.SendToRoom("ca", obj);
        }

        public void OnClickSettings()
        {
            AudioManager.PlayClick();

            screenSettingsGame.gameObject.SetActive(true);
            screenSettingsGame.Start();
        }

        public void OnClickDebugMaster()
        {
            // Example: the first click schedules ResetCount in 3 s; if an eleventh click comes
            // before then, canvasMaster flips and the count starts over.
            count++;
            if (count == 1)
            {
                Invoke("ResetCount", 3);
            }
            if (count > 10)
            {
                count = 0;

                if (canvasMaster.activeInHierarchy)
                {
                    canvasMaster.SetActive(false);
                }
                else
                {
                    canvasMaster.SetActive(true);
                }
            }
        }

        public void OnClickChangeModel3D()
        {
            // The toggle flips first so that the new value is the one stored in the room variable
            // and the static flag.
            SetToggle(!toggleIsOn);
            AudioManager.PlayClick();
            SERVER.SetRV("vc_videoenabled", toggleIsOn);
            SmartFoxVideoChat.WC_VIDEO_ENABLED = toggleIsOn;
        }

        public void OnClickScreenshot()
        {
            if (!canTakeScreenshot)
            {
                return;
            }
            // The flag stays false until the flash fades in after a 0.1 s delay and back out,
            // about 0.35 s, which blocks rapid repeat shots.
            canTakeScreenshot = false;
            ScreenshotManager.TakeScreenshot(SERVER.sfs.LastJoinedRoom.Name, "Screenshot" + screenshotCounter);
            screenshotSource.Play();

            flash.DOFade(1f, 0.1f).SetDelay(0.1f).OnComplete(() =>
            {
                flash.DOFade(0f, 0.15f).OnComplete(() =>
                {
                    canTakeScreenshot = true;
                });
            });
            // The counter gives each shot its own name, such as Screenshot0 then Screenshot1.
            screenshotCounter++;
        }

        public void PlayItemSound(ItemType type)
        {
            // While the super arm is active every collect uses the first source with the frenzy
            // clip, and a clip already playing is left running instead of restarted.
            if (armControllerActive is SuperArmController)
            {
                if (!itensSources[0].isPlaying)
                {
                    itensSources[0].clip = frenzyCollectClip;
                    itensSources[0].Play();
                }
                return;
            }
            // Types not listed here play nothing.
            switch (type)
            {
                case ItemType.NormalChip:
                    PlayAvaiableAudioSource(bitePotato);
                    break;
                case ItemType.BadChip:
                    PlayAvaiableAudioSource(badItem);
                    break;
                case ItemType.SuperChip:
                    PlayAvaiableAudioSource(bitePotato);
                    break;
                case ItemType.GoodClock:
                    PlayAvaiableAudioSource(goodItem);
                    break;
                case ItemType.BadClock:
                    PlayAvaiableAudioSource(badItem);
                    break;
                case ItemType.Ketchup:
                    PlayAvaiableAudioSource(ketchupSplash);
                    break;
                case ItemType.Gift:
                    PlayAvaiableAudioSource(goodItem);
                    break;
            }
        }

        public void PlayAvaiableAudioSource(AudioClip clip)
        {
            // The first idle source plays the clip; when all are busy the sound is dropped.
            foreach (var source in itensSources)
            {
                if (!source.isPlaying)
                {
                    source.clip = clip;
                    source.Play();
                    return;
                }
            }
        }
    }

    public class Item : MonoBehaviour, ISFSSerializable
    {
        /// <summary>
        /// Stays -1 until FromSFSObject assigns the networked id.
        /// </summary>
        public int itemId = -1;
        public ItemType type;
        public GameManager gameManager;
        private Transform parent;
        private Vector3 rotationDir = Vector3.zero;
        /// <summary>
        /// Degrees per second added to the pivot's x (speed.x) and y (speed.y) Euler angles.
        /// </summary>
        public Vector2 speed = Vector3.zero;

        private void Start()
        {
            parent = transform.parent;
            // Random spin axis and rate, at most 50 degrees per second, picked locally, so it
            // differs per client.
            rotationDir = UnityEngine.Random.insideUnitSphere * 50f;
        }

        /// <summary>
        /// Pitch bounds in signed degrees: the pivot's x is kept between -60 and 10.
        /// </summary>
        private const int upperLimit = -60;
        private const int bottomLimit = 10;

        private void Update()
        {
            transform.Rotate(rotationDir * Time.deltaTime);
            // Roll is forced to zero every frame.
            parent.eulerAngles = new Vector3(parent.eulerAngles.x + speed.x * Time.deltaTime, parent.eulerAngles.y + speed.y * Time.deltaTime, 0f);
            //CHECK LIMITS
            if (!gameManager.SERVER.IsMaster)
            {
                // Non-master items keep moving and wait for the master's "u" message to reverse.
                return;
            }

            // eulerAngles.x lies in 0..360, so values over 180 are shifted to signed form: 350
            // becomes -10.
            var x = parent.eulerAngles.x;
            if (x > 180f)
            {
                x -= 360f;                                
            }

            // Bounces only when moving toward the exceeded bound: with speed.x = -5 and x = -62
            // the pivot snaps to -60 and speed.x becomes 5.
            if ((speed.x < 0f && x < upperLimit) || (speed.x > 0f && x > bottomLimit))
            {
                parent.eulerAngles = new Vector3(x < 0f ? upperLimit : bottomLimit, parent.eulerAngles.y, 0f);
                UpdateSpeedX(-speed.x);
                var obj = new SFSObject();
                obj.PutInt("i", itemId);
                obj.PutFloat("v", speed.x);
                // Other clients apply the new speed through UpdateSpeedX in the "u" case.
                gameManager.SERVER.SendToRoom("u", obj);
            }
        }

        public void UpdateSpeedX(float value)
        {
            // Only the pitch speed changes; the yaw speed is kept.
            speed = new Vector2(value, speed.y);
        }

        [ContextMenu("DebugRotation")]
        public void DebugRotation()
        {
            Debug.Log(name + " " + transform.parent.localRotation.eulerAngles.x);
        }

        /// <summary>
        /// Keys match FromSFSObject: id, type, pivot pitch and yaw, and both speeds.
        /// </summary>
        public ISFSObject ToSFSObject()
        {
            var obj = new SFSObject();
            obj.PutInt("i", itemId);
            obj.PutInt("t", (int)type);
            obj.PutFloat("x", transform.parent.rotation.eulerAngles.x);
            obj.PutFloat("y", transform.parent.rotation.eulerAngles.y);
            obj.PutFloat("v", speed.x);
            obj.PutFloat("h", speed.y);
            return obj;
        }

        public void FromSFSObject(ISFSObject obj)
        {
            // Assigned here as well as in Start because CreateItem calls this before Start has
            // run.
            parent = transform.parent;
            itemId = obj.GetInt("i");
            type = (ItemType)obj.GetInt("t");
            parent.eulerAngles = new Vector3(obj.GetFloat("x"), obj.GetFloat("y"), 0f);
            speed = new Vector2(obj.GetFloat("v"), obj.GetFloat("h"));
        }

        void OnTriggerEnter(Collider other)
        {
            // Any trigger contact collects; OnCollect decides whether it counts.
            Collect();
        }

        public void Collect()
        {
            gameManager.OnCollect(this);
        }
    }
}

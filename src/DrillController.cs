/*
 * Drives one player's drill in a Mirror networked game. Only the instance with authority reads
 * mouse or touch input: it steers toward the pointer, wraps x across the looping terrain, charges
 * and fires a boost, mines resources it passes over and bumps enemy drills ahead of it. Thrust is
 * applied in FixedUpdate only while the drill is below y = 0. Setup, bumps and finished upgrades
 * go from client to server by Command and back out by ClientRpc or TargetRpc. Mined ore feeds the
 * Inventory, and once a pending MechUpgrade's four costs are covered it is paid for and passed to
 * the local MechController.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DrillController : NetworkBehaviour
{
    private const float speed = 12f;
    /// <summary>
    /// Added once as a single force when a boost fires, unlike speed, which is added every physics
    /// step in terrain.
    /// </summary>
    private float boostSpeed = 500f;
    private const float rotationSpeed = 3.5f;

    [SerializeField] private bool isBoost;
    /// <summary>
    /// Seconds since the last boost, counted up to 3; FixedUpdate sets it back to 0 when a boost is
    /// applied.
    /// </summary>
    [SerializeField] float boostTimer = 3.0f;
    [SerializeField] private bool boostReady = true;

    private bool isHuman;

    [SerializeField] private GameObject drillObject;
    private Rigidbody2D rigidBody;
    private ResourceManager resourceManager;
    private Inventory inventory;

    [SerializeField] private GameObject humanDrillSprite;
    [SerializeField] private GameObject alienDrillSprite;
    private Animator animator;

    private MechUpgrade workingUpgrade;

    [SerializeField] private GameObject UI;
    [SerializeField] private TextMeshProUGUI copperText;
    [SerializeField] private TextMeshProUGUI ironText;
    [SerializeField] private TextMeshProUGUI goldText;
    [SerializeField] private TextMeshProUGUI diamondText;

    [SerializeField] private Image boostBar;

    [SerializeField] private TrailRenderer trail;

    [SerializeField] private LayerMask drillMask;

    private int index;

    [SerializeField] private AudioSource upgradeAudio;
    [SerializeField] private AudioClip[] humanAttack;
    [SerializeField] private AudioClip[] humanSpeed;
    [SerializeField] private AudioClip[] humanDefence;
    [SerializeField] private AudioClip[] alienAttack;
    [SerializeField] private AudioClip[] alienSpeed;
    [SerializeField] private AudioClip[] alienDefence;
    private AudioClip chosenClip;

    [SerializeField] private AudioSource drillSource;
    [SerializeField] private AudioSource secondSource;
    [SerializeField] private AudioSource miningSource;
    [SerializeField] private AudioClip boostClip;
    [SerializeField] private AudioClip chargeClip;
    [SerializeField] private AudioClip bumpClip;

    [SerializeField] private LayerMask resourceMask;
    /// <summary>
    /// Collider credited most recently, so staying over the same resource across frames counts it
    /// only once.
    /// </summary>
    private Collider2D lastMined;

    [SerializeField] private LayerMask enemyMask;

    private const float bumpDetectDist = 0.5f;
    private const float bumpForce = 2.0f;

    private void OnEnable()
    {
        // Physics, layer, position and rotation all act on the child drillObject, not on this
        // component's own transform.
        rigidBody = drillObject.GetComponent<Rigidbody2D>();
        resourceManager = GetComponent<ResourceManager>();
        inventory = GetComponent<Inventory>();
        drillObject.SetActive(true);

        // Only the owning client sends setup, points the camera and shows the UI; every other copy
        // only gets a different layer.
        if (hasAuthority)
        {
            // Send command to the server to synchronize
            if (LobbyController.chosenFaction == Faction.HUMAN)
            {
                CmdHumanSetup();
            }

            if (LobbyController.chosenFaction == Faction.ALIEN)
            {
                CmdAlienSetup();
            }
            // Get the main camera (should always return when there's only one camera active in the scene) and set the target to this object
            Camera.main.GetComponent<CameraController>().SetTarget(drillObject.transform);

            drillObject.layer = 13;
            UI.SetActive(true);

            Dev.Console.Instance().LogText("Drill controller activated");
        }
        else
        {
            drillObject.layer = 11;
        }
    }

    /// <summary>
    /// Round trip: the owner asks the server, and the server tells every client to show the human
    /// sprite and place the drill.
    /// </summary>
    [Command]
    private void CmdHumanSetup()
    {
        RpcHumanSetup();
    }

    [ClientRpc]
    private void RpcHumanSetup()
    {
        humanDrillSprite.SetActive(true);
        alienDrillSprite.SetActive(false);
        animator = humanDrillSprite.GetComponent<Animator>();
        // Humans start at x = 5 and aliens at x = -5, each at a y between -5 and -1 drawn by
        // Random.Range on the client running the RPC.
        drillObject.transform.position = new Vector3(5, Random.Range(-5f, -1f), 0);
        isHuman = true;
    }

    [Command]
    private void CmdAlienSetup()
    {
        RpcAlienSetup();
    }

    [ClientRpc]
    private void RpcAlienSetup()
    {
        humanDrillSprite.SetActive(false);
        alienDrillSprite.SetActive(true);
        animator = alienDrillSprite.GetComponent<Animator>();
        drillObject.transform.position = new Vector3(-5, Random.Range(-5f, -1f), 0);
        isHuman = false;
    }

    private void Update()
    {
        if (!hasAuthority)
        {
            return;
        }

        if (Application.isMobilePlatform)
        {
            // Mobile controls
            if (Input.touchCount > 0)
            {
                Touch t = Input.GetTouch(0);

                // The touch point in world space minus the drill position gives an unnormalized
                // vector toward the finger.
                Vector2 directionToTouchPos = Camera.main.ScreenToWorldPoint(t.position) - drillObject.transform.position;

                // The Lerp factor 3.5 × deltaTime turns the heading gradually, about 6% of the way
                // per frame at 60 fps.
                Vector2 newHeading = Vector2.Lerp(GetHeading(), directionToTouchPos.normalized, rotationSpeed * Time.deltaTime);

                SetHeading(newHeading);
            }
        }
        else
        {
            // Get the direction the mouse is pointing
            // Subtract the drill's world position from the mouse's world pos to get a direction vector
            Vector2 directionToMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition) - drillObject.transform.position;

            // Normalize it to get only the direction.
            Vector2 newHeading = Vector2.Lerp(GetHeading(), directionToMousePos.normalized, rotationSpeed * Time.deltaTime);

            // Set the drill's up vector to the direction.
            SetHeading(newHeading);
        }

        // The wrap runs before mining and bumping, so their raycasts use the wrapped position.
        LoopingTerrainUpdate();
        BoostUpdate();
        MineResourceUpdate();
        BumpDrillUpdate();
    }

    private void LoopingTerrainUpdate()
    {
        // Wraps a world 50 units wide: x = -25.3 becomes 24.7, and x = 25.2 becomes -24.8.
        if (drillObject.transform.position.x < -25.0f)
        {
            Vector3 newPos = drillObject.transform.position;
            newPos.x += 50.0f;
            drillObject.transform.position = newPos;
        }
        if (drillObject.transform.position.x > 25.0f)
        {
            Vector3 newPos = drillObject.transform.position;
            newPos.x -= 50.0f;
            drillObject.transform.position = newPos;
        }
    }

    [Command]
    private void CmdTeleportRight()
    {
        RpcTeleportRight();
    }

    [ClientRpc]
    private void RpcTeleportRight()
    {
        Vector3 newPos = drillObject.transform.position;
        newPos.x += 50.0f;
        drillObject.transform.position = newPos;
    }

    [Command]
    private void CmdTeleportLeft()
    {
        RpcTeleportLeft();
    }

    [ClientRpc]
    private void RpcTeleportLeft()
    {
        Vector3 newPos = drillObject.transform.position;
        newPos.x -= 50.0f;
        drillObject.transform.position = newPos;
    }

    private void BoostUpdate()
    {
        // A press only arms isBoost; FixedUpdate applies the force later.
        if (boostReady)
        {
            if (Application.isMobilePlatform)
            {
                // On mobile the boost needs a second finger that has just touched down, while the
                // first finger steers.
                if (Input.touchCount == 2)
                {
                    Touch t = Input.GetTouch(1);

                    if (t.phase == TouchPhase.Began)
                    {
                        isBoost = true;
                        drillSource.PlayOneShot(boostClip,0.05f);
                    }
                }
            }
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    isBoost = true;
                    drillSource.PlayOneShot(boostClip, 0.05f);
                }
            }
        }

        // The bar fill is boostTimer / 3, so 1.5 s after a boost it shows half full.
        boostBar.fillAmount = boostTimer / 3.0f;
        // Below 3 the boost stays locked and the timer keeps counting; at 3 or more the boost is
        // ready until the next one fires.
        if (boostTimer < 3.0f)
        {
            boostTimer += Time.deltaTime;
            boostReady = false;
        }

        if (boostTimer >= 3.0f)
        {
            boostReady = true;
        }
    }

    private void MineResourceUpdate()
    {
        // A zero direction makes this a point test at the drill's position against the resource
        // layer.
        RaycastHit2D hit = Physics2D.Raycast(drillObject.transform.position, Vector2.zero, 100.0f, resourceMask);

        if (hit.collider != null)
        {
            // Check if same resource is being hit
            if (hit.collider == lastMined)
            {
                return;
            }

            // Remembered so the following frames over the same collider return early; moving onto
            // a different resource replaces it.
            lastMined = hit.collider;

            // Each matching tag adds one unit of its ore; a collider with none of these tags still
            // reaches the destroy call.
            if (hit.transform.tag == "Copper")
            {
                inventory.AddCopper(1);
            }
            if (hit.collider.tag == "Iron")
            {
                inventory.AddIron(1);
            }
            if (hit.collider.tag == "Gold")
            {
                inventory.AddGold(1);
            }
            if (hit.collider.tag == "Diamond")
            {
                inventory.AddDiamond(1);
            }

            // Destroy Resource
            resourceManager.CmdDestroyResource(hit.transform.position);

            // Refreshing the UI also completes a pending upgrade if this pickup covered the last
            // of its cost.
            UpdateInventoryUI();
        }
    }

    private void BumpDrillUpdate()
    {
        // Make a raycast going "up" i.e. in the direction the drill faces, which returns out what structure was hit, and check distance
        RaycastHit2D hit = Physics2D.Raycast(drillObject.transform.position, drillObject.transform.up, bumpDetectDist, enemyMask);

        Debug.DrawRay(drillObject.transform.position, drillObject.transform.up * bumpDetectDist, Color.green);


        // This fires on every frame an enemy stays within 0.5 units ahead, each time playing the
        // sound and sending a Command.
        if (hit.collider != null)
        {
            // The push goes to the parent of the hit object, whose NetworkIdentity the server step
            // reads.
            GameObject hitGameObject = hit.transform.parent.gameObject;
            // The vector is not normalized, so a larger gap between the centers gives a stronger
            // push.
            Vector2 pushDirection = hit.transform.position - drillObject.transform.position;
            
            drillSource.PlayOneShot(bumpClip, 0.1f);

            CmdBumpEnemy(hitGameObject, pushDirection);
        }

    }

    [Command]
    public void CmdBumpEnemy(GameObject a_target, Vector2 a_pushDirection)
    {
        // The server looks up the connection that owns the bumped object, so only that player's
        // client runs the push.
        NetworkIdentity identity = a_target.GetComponent<NetworkIdentity>();
        TargetPushBack(identity.connectionToClient, a_pushDirection);
    }

    [TargetRpc]

    public void TargetPushBack(NetworkConnection a_target, Vector2 a_pushDirection)
    {
        // Runs on the bumped player's client and applies knockback through the DrillController on
        // that connection's player object.
        a_target.identity.gameObject.GetComponent<DrillController>().KnockBack(a_pushDirection);
    }

    public void KnockBack(Vector2 a_pushDirection)
    {
        // The impulse is the push vector × 2, so a 0.4-unit offset gives an impulse of 0.8 along
        // it.
        rigidBody.AddForce(a_pushDirection * bumpForce, ForceMode2D.Impulse);
        drillSource.PlayOneShot(bumpClip, 0.1f);
    }

    private void FixedUpdate()
    {
        if (!hasAuthority)
        {
            return;
        }

        // Below y = 0 the drill ignores gravity and thrusts along its heading with force 12 each
        // step; above it falls and cannot boost.
        if (InTerrain())
        {
            rigidBody.gravityScale = 0;
            Vector3 movement = GetHeading() * speed;
            rigidBody.AddForce(movement);

            // A boost armed while above ground stays pending here until the drill is back in
            // terrain.
            if (isBoost == true)
            {
                Vector3 boostMovement = GetHeading() * boostSpeed;
                rigidBody.AddForce(boostMovement);
                // Resetting the timer starts the 3 s cooldown that BoostUpdate counts back up.
                boostTimer = 0;
                isBoost = false;
                secondSource.PlayOneShot(chargeClip, 0.1f);
            }
            MiningAudio();
        } else
        {
            miningSource.Stop();
            rigidBody.gravityScale = 1;
        }
    }

    private void MiningAudio()
    {
        // Checked so the loop is not restarted on every physics step.
        if (!miningSource.isPlaying)
        {
            miningSource.Play();
        }
    }

    // Gets the direction we are facing
    public Vector2 GetHeading()
    {
        return drillObject.transform.up;
    }

    // Sets the heading we are facing
    public void SetHeading(Vector2 a_heading)
    {
        // With forward fixed on z, the drill turns in the 2D plane so that its up axis points
        // along the heading; the length of a_heading does not matter.
        drillObject.transform.rotation = Quaternion.LookRotation(Vector3.forward, a_heading);
    }

    private bool InTerrain()
    {
        // Everything below world y = 0 counts as terrain.
        if (drillObject.transform.position.y < 0)
        {
            return true;
        }

        return false;
    }

    private void UpdateInventoryUI()
    {
        // With no pending upgrade the labels show plain counts; otherwise they show have / cost,
        // for example "3 / 5".
        if (workingUpgrade == null)
        {
            copperText.text = inventory.GetCopper().ToString();
            ironText.text = inventory.GetIron().ToString();
            goldText.text = inventory.GetGold().ToString();
            diamondText.text = inventory.GetDiamond().ToString();
        }
        else
        {
            copperText.text = inventory.GetCopper() + " / " + workingUpgrade.copperCost;
            ironText.text = inventory.GetIron() + " / " + workingUpgrade.ironCost;
            goldText.text = inventory.GetGold() + " / " + workingUpgrade.goldCost;
            diamondText.text = inventory.GetDiamond() + " / " + workingUpgrade.diamondCost;

            // All four costs must be met, and meeting them completes the upgrade straight from
            // this refresh.
            if (inventory.GetCopper() >= workingUpgrade.copperCost && inventory.GetIron() >= workingUpgrade.ironCost && inventory.GetGold() >= workingUpgrade.goldCost && inventory.GetDiamond() >= workingUpgrade.diamondCost)
            {
                CompleteUpgrade();
            }
        }
    }

    /// <summary>
    /// The level indexes the matching array on Upgrades, so it has to lie within that array's
    /// bounds.
    /// </summary>
    public void RecieveUpgradeRequirements(UpgradeType a_type, int a_level)
    {
        // Check if local client instance
        if (!hasAuthority || !enabled)
        {
            return;
        }

        // Repeating the current type and level does nothing, so the voice line is not replayed;
        // the pair is kept after CompleteUpgrade, so asking for it again is ignored too.
        if (a_type == workingUpgradeType && a_level == workingUpgradeLevel)
        {
            return;
        }

        workingUpgradeType = a_type;
        workingUpgradeLevel = a_level;

        switch (a_type)
        {
            case UpgradeType.ATTACK:
                workingUpgrade = GetComponent<Upgrades>().attack[a_level];

                // Stops any earlier voice line so only one plays at a time.
                if (upgradeAudio.isPlaying)
                {
                    upgradeAudio.Stop();
                }
                if (isHuman)
                {
                    // The integer Random.Range excludes its maximum, so index runs from 0 to
                    // Length - 1.
                    index = Random.Range(0, humanAttack.Length);
                    chosenClip = humanAttack[index];
                    upgradeAudio.PlayOneShot(chosenClip);
                }
                else
                {
                    index = Random.Range(0, alienAttack.Length);
                    chosenClip = alienAttack[index];
                    upgradeAudio.PlayOneShot(chosenClip);
                }

                break;
            case UpgradeType.SPEED:
                workingUpgrade = GetComponent<Upgrades>().speed[a_level];

                if (upgradeAudio.isPlaying)
                {
                    upgradeAudio.Stop();
                }

                if (isHuman)
                {
                    index = Random.Range(0, humanSpeed.Length);
                    chosenClip = humanSpeed[index];
                    upgradeAudio.PlayOneShot(chosenClip);
                }
                else
                {
                    index = Random.Range(0, alienSpeed.Length);
                    chosenClip = alienSpeed[index];
                    upgradeAudio.PlayOneShot(chosenClip);
                }
                break;
            case UpgradeType.DEFENCE:
                workingUpgrade = GetComponent<Upgrades>().defence[a_level];

                if (upgradeAudio.isPlaying)
                {
                    upgradeAudio.Stop();
                }

                if (isHuman)
                {
                    index = Random.Range(0, humanDefence.Length);
                    chosenClip = humanDefence[index];
                    upgradeAudio.PlayOneShot(chosenClip);
                }
                else
                {
                    index = Random.Range(0, alienDefence.Length);
                    chosenClip = alienDefence[index];
                    upgradeAudio.PlayOneShot(chosenClip);
                }
                break;
        }

        // Shows have / cost at once and completes the upgrade right away if the inventory already
        // covers it.
        UpdateInventoryUI();
    }

    private void CompleteUpgrade()
    {
        // Costs are taken off by adding negative amounts.
        inventory.AddCopper(-workingUpgrade.copperCost);
        inventory.AddIron(-workingUpgrade.ironCost);
        inventory.AddGold(-workingUpgrade.goldCost);
        inventory.AddDiamond(-workingUpgrade.diamondCost);

        // Cleared before the refresh so the labels fall back to plain counts and the cost check
        // does not run again.
        workingUpgrade = null;
        UpdateInventoryUI();
        // Sends the stored type and level, which stay set, together with this client's faction so
        // that receivers can filter on it.
        CmdUpgradeCompleted(workingUpgradeType, workingUpgradeLevel, LobbyController.chosenFaction);
    }

    private UpgradeType workingUpgradeType;
    private int workingUpgradeLevel;
    [Command]
    private void CmdUpgradeCompleted(UpgradeType a_type, int a_level, Faction a_faction)
    {

        RpcUpgradeCompleted(a_type, a_level, a_faction);
    }

    [ClientRpc]
    private void RpcUpgradeCompleted(UpgradeType a_type, int a_level, Faction a_faction)
    {
        // Every client receives this, but only clients of the same faction pass the upgrade on.
        if (a_faction != LobbyController.chosenFaction)
        {
            return;
        }

        // Get the mech controller instance for the local client instance
        MechController mechController = NetworkClient.connection.identity.gameObject.GetComponent<MechController>();

        // Only an enabled local MechController receives the upgrade.
        if (mechController.enabled)
        {
            mechController.RecieveUpgrade(a_type, a_level);
        }
    }
}

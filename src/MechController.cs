/*
 * Drives one networked mech: on the owning client it reads stick input, moves the mech's
 * Rigidbody2D, handles jumps and fuel-limited boosting, charges and releases directional attacks,
 * and applies upgrades. Update runs the per-frame logic in a fixed order (death check, jump and
 * boost, facing, attack, ground check), and FixedUpdate then steers with ground or air rules based
 * on the state GroundCheck last set. Each animation, sound or particle change is applied locally,
 * then sent through a Command to a ClientRpc that skips the authority copy so the owner does not
 * play it twice. A hit goes from the attacker to the server and then to the target's owning
 * client, which applies the knockback itself. Faction, sprite and animator are set only when the
 * setup RPC arrives, so animator can still be null, and isHuman is false until then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MechController : NetworkBehaviour
{
    //Movement

    [SerializeField] private State currentState;
    /// <summary>
    /// Layers that the box cast in GroundCheck treats as ground.
    /// </summary>
    [SerializeField] private LayerMask groundLayerMask;
    /// <summary>
    /// How far below the mech's position the ground box is swept.
    /// </summary>
    float groundCheckDistance = 0.7f;
    Vector2 groundCheckSize = new Vector2(0.4f, 0.1f);

    /// <summary>
    /// Latest move vector from OnMove. Its x drives ground speed and air force, and a y above
    /// leftStickJumpActivation also counts as holding jump.
    /// </summary>
    Vector2 moveInput = Vector2.zero;

    float maxSpeed = 4.0f;
    float groundAccel = 0.2f;
    float groundDrag = 2.0f;
    float airForce = 14.0f;
    float airDrag;
    /// <summary>
    /// Downward stick input is multiplied by this in AirUpdate, so pulling down falls faster than
    /// pushing sideways moves.
    /// </summary>
    float dropForceMultiplier = 2.0f;

    const float leftStickJumpActivation = 0.5f;

    const float jumpForce = 12.0f;
    const float jumpCooldown = 0.5f;

    /// <summary>
    /// Boost drains fuel by Time.deltaTime each frame, so a full tank of 1.0 gives about one second
    /// of boosting.
    /// </summary>
    const float maxBoostFuel = 1.0f;
    const float boostForce = 30.0f;
    bool isBoosting = false;
    /// <summary>
    /// Refilled to maxBoostFuel on every frame that GroundCheck finds ground.
    /// </summary>
    float boostFuel = 1.0f;
    [SerializeField] private RectTransform humanFuelBar;
    [SerializeField] private RectTransform alienFuelBar;

    //Attack

    const float minAttackPower = 0.2f;
    /// <summary>
    /// Cap on the length of the charged attack vector. It also sets the light/heavy split at half
    /// its value, and attack upgrades raise it.
    /// </summary>
    float maxAttackPower = 4.0f;
    float attackPowerBuildSpeed = 4.0f;
    /// <summary>
    /// Cosine limit for the dot product between the stick direction and the charge direction. Below
    /// 0.5, meaning more than 60 degrees apart or the stick released, ResetAttack is scheduled.
    /// </summary>
    const float attackDirectionResetThreshold = 0.5f;
    /// <summary>
    /// The stick counts as released when its length is at or below this. SetMoveSpeedAnim also
    /// reuses it as the run-sound pitch factor.
    /// </summary>
    const float attackActivationRadius = 0.05f;
    /// <summary>
    /// Delay before ResetAttack rechecks the stick. The same value is reused as the PlayOneShot
    /// volume scale and as the run-sound speed threshold.
    /// </summary>
    const float attackReleaseTime = 0.1f;
    const float attackDistance = 1.2f;
    const float attackCooldown = 0.5f;
    /// <summary>
    /// Cleared when an attack fires and set again after attackHitDelay plus attackCooldown (0.7 s).
    /// AttackUpdate does nothing in between.
    /// </summary>
    bool canAttack = true;

    [SerializeField] private LayerMask attackLayerMask;
    [SerializeField] private GameObject attackCollider;
    Vector2 attackInput;
    /// <summary>
    /// Accumulated charge vector. Its direction aims the raycast, and the whole vector becomes the
    /// knockback impulse sent to the target.
    /// </summary>
    Vector2 attackPower;

    /// <summary>
    /// Holds only the most recently started ResetAttack, so Attack can stop it once the charge has
    /// been spent.
    /// </summary>
    Coroutine resetAttackCoroutine;

    [SerializeField] private Transform attackDirectionSprite;

    const float attackHitDelay = 0.2f;

    [SerializeField] private ParticleSystem attackChargeParticles;
    Color attackChargeParticleStartColor = new Color(0, 0, 1, 100 / 255f);
    Color attackChargeParticleEndColor = new Color(1, 0, 0, 100 / 255f);
    /// <summary>
    /// Lerp parameter for the charge colour. Color.Lerp clamps it to 0..1, so after a reset to -5
    /// the colour stays at the start tint until this climbs past zero.
    /// </summary>
    float attackChargeParticleLerpTime = 0;

    [SerializeField] private ParticleSystem explosionParticles;
    [SerializeField] private ParticleSystem hitParticles;

    //Death

    float knockbackMultiplier = 1.0f;
    /// <summary>
    /// Added per unit of attack magnitude. A hit of length 4 raises the multiplier by 0.4.
    /// </summary>
    float knockbackIncrease = 0.1f;
    const float maxKnockbackMultiplier = 5.0f;
    /// <summary>
    /// Computed as (knockbackMultiplier - 1) / 5 * 100. A multiplier of 1 shows 0%, and 6 shows
    /// 100%.
    /// </summary>
    float healthPercent;

    [SerializeField] private RectTransform humanHealthRect;
    [SerializeField] private RectTransform alienHealthRect;

    [SerializeField] public GameObject mechObject;
    /// <summary>
    /// Used when no spawn object with the faction's tag exists in the scene.
    /// </summary>
    Vector3 spawnPoint = new Vector3(0, 10, 0);
    Animator animator;
    [SerializeField] GameObject humanMechSprite;
    [SerializeField] GameObject alienMechSprite;
    [SerializeField] GameObject humanUI;
    [SerializeField] GameObject alienUI;
    /// <summary>
    /// Body of mechObject rather than of this component's own object. All movement and knockback
    /// act on it.
    /// </summary>
    Rigidbody2D rb;

    /// <summary>
    /// Falling to or below y = 0 kills the mech.
    /// </summary>
    const float deathHeight = 0;

    /// <summary>
    /// Set on every copy by the setup RPC. RpcKillMech uses it to choose which faction to report.
    /// </summary>
    Faction mechFaction = Faction.NULL;

    //Audio

    bool isHuman = false;

    [SerializeField] AudioSource mechSource;
    [SerializeField] AudioSource secondSource;

    [SerializeField] AudioClip alienLAttack;
    [SerializeField] AudioClip alienHAttack;
    [SerializeField] AudioClip alienIdle;
    [SerializeField] AudioClip alienJump;
    [SerializeField] AudioClip alienHit;
    [SerializeField] AudioClip alienRun;
    [SerializeField] AudioClip alienThruster;

    [SerializeField] AudioClip humanLAttack;
    [SerializeField] AudioClip humanHAttack;
    [SerializeField] AudioClip humanIdle;
    [SerializeField] AudioClip humanJump;
    [SerializeField] AudioClip humanHit;
    [SerializeField] AudioClip humanRun;
    [SerializeField] AudioClip humanThruster;

    //InputStuff (lol)

    float attackDirectionTimer = attackDirectionResetTime;
    const float attackDirectionResetTime = 0.8f;

    /// <summary>
    /// Blocks a second jump for jumpCooldown after each jump.
    /// </summary>
    bool jumpOffCooldown = true;
    /// <summary>
    /// Both jump inputs must be let go before another jump or boost can start. Jumping and running
    /// out of fuel both clear it.
    /// </summary>
    bool jumpReleased = true;
    bool jumpButtonActive = false;
    bool jumpStickActive = false;

    /// <summary>
    /// Becomes true only once the mech is falling or at its apex while jump is held, and each
    /// ground jump clears it.
    /// </summary>
    bool canBoost = false;

    //Upgrades!!!
    int attackLevel = 0;
    int speedLevel = 0;
    int defenceLevel = 0;
    [SerializeField] private RectTransform humanAttackUpgradeBar;
    [SerializeField] private RectTransform humanSpeedUpgradeBar;
    [SerializeField] private RectTransform humanDefenceUpgradeBar;
    [SerializeField] private RectTransform alienAttackUpgradeBar;
    [SerializeField] private RectTransform alienSpeedUpgradeBar;
    [SerializeField] private RectTransform alienDefenceUpgradeBar;
    /// <summary>
    /// Indicator shown while an upgrade request is pending. It is moved under the grandparent of
    /// the chosen track's bar.
    /// </summary>
    [SerializeField] private RectTransform workingUpgradeRect;

    //Particle Magics
    const float hitParticlesVelocityModifier = 2.5f;
    const float attackParticleEndSpeed = 6.0f;

    //Network stuff set up
    private void Awake()
    {
        // Awake runs before OnEnable, so the body is ready when OnEnable freezes its rotation.
        rb = mechObject.GetComponent<Rigidbody2D>();
        // airDrag = 14 / 4 = 3.5. For a unit-mass body, full sideways air force then balances
        // linear drag at about maxSpeed. A later speed upgrade does not recompute it.
        airDrag = airForce / maxSpeed;

    }

    void OnEnable()
    {
        // Only the owning client reads its lobby choice and asks the server to broadcast the
        // faction. The other copies learn their faction from the resulting RPC.
        if(hasAuthority)
        {
            // The owned mech's attack collider is put on a different layer from remote mechs'
            // colliders.
            attackCollider.layer = 13;

            Camera.main.GetComponent<CameraController>().SetTarget(mechObject.transform);

            //Getting the factions and setting up stuff here
            if(LobbyController.chosenFaction == Faction.HUMAN)
            {
                // The Command relays to every client, including this one, so all copies of this
                // mech get the same sprite, animator and facing.
                CmdHumanSetup();
                humanUI.SetActive(true);
            }
            if(LobbyController.chosenFaction == Faction.ALIEN)
            {
                CmdAlienSetup();
                alienUI.SetActive(true);
            }

            // Keeps the 2D body upright; without this, knockback and collisions could spin it.
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;

            UpdateUpgradeUI();

            // Places the mech now, and the sceneLoaded subscription repeats this after each later
            // qualifying scene load.
            SetSpawn();

            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            attackCollider.layer = 11;
        }

        // Runs on every copy, owned or not, so remote mechs become visible too.
        mechObject.SetActive(true);
    }

    void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so a disabled or destroyed controller is not
        // called on later scene loads.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    [Command]
    void CmdHumanSetup()
    {
        RpcHumanSetup();
    }

    [ClientRpc]
    void RpcHumanSetup()
    {
        mechFaction = Faction.HUMAN;

        humanMechSprite.SetActive(true);
        alienMechSprite.SetActive(false);

        animator = humanMechSprite.GetComponent<Animator>();

        // Humans start facing left and aliens facing right.
        LookLeft();

        isHuman = true;
    }

    [Command]
    void CmdAlienSetup()
    {
        RpcAlienSetup();
    }

    [ClientRpc]
    void RpcAlienSetup()
    {
        mechFaction = Faction.ALIEN;

        humanMechSprite.SetActive(false);
        alienMechSprite.SetActive(true);

        animator = alienMechSprite.GetComponent<Animator>();

        LookRight();

        isHuman = false;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Only scenes with build index 4 or higher move the mech to a spawn point.
        if(scene.buildIndex >= 4)
            SetSpawn();
    }

    /// <summary>
    /// Uses the local lobby faction rather than mechFaction, so it works before the setup RPC has
    /// arrived. If no tagged object is found, the previous spawnPoint is reused, which at first is
    /// (0, 10, 0).
    /// </summary>
    private void SetSpawn()
    {
        //This is so bad, man.
        if(LobbyController.chosenFaction == Faction.HUMAN)
        {
            if(GameObject.FindGameObjectWithTag("HumanSpawn"))
                spawnPoint = GameObject.FindGameObjectWithTag("HumanSpawn").transform.position;
        }
        
        if(LobbyController.chosenFaction == Faction.ALIEN)
        {
            if(GameObject.FindGameObjectWithTag("AlienSpawn"))
                spawnPoint = GameObject.FindGameObjectWithTag("AlienSpawn").transform.position;
        }

        if(mechObject != null)
            mechObject.transform.position = spawnPoint;

        Dev.Console.Instance().LogText("Spawning at: " + spawnPoint);
    }

    private void Update()
    {
        if(!hasAuthority)
            return;

        // The kill Command is sent from the owner only, so the server relays a single death to
        // every client.
        if(mechObject.transform.position.y <= deathHeight)
        {
            CmdKillMech();
            enabled = false;        //send the kill once; the RPC disables the other copies
        }

        //Movement
        JumpUpdate();

        //Attack
        DirectionUpdate();
        AttackUpdate();

        // Runs last, so the next FixedUpdate and the next frame's JumpUpdate see this frame's
        // ground state.
        GroundCheck();
    }

    //Movement is on fixed update
    private void FixedUpdate()
    {
        if(!hasAuthority)
            return;

        if(currentState == State.GROUND)
        {
            GroundUpdate();
        }
        if(currentState == State.AIR)
        {
            AirUpdate();
        }
    }

    private void DirectionUpdate()
    {
        // Any remaining charge keeps the timer at zero. Once the charge is spent the timer climbs,
        // and for 0.8 s facing stays where the charge left it because attackPower.x is then zero.
        // After that, facing follows the sign of horizontal velocity, and zero velocity keeps the
        // current facing.
        if(attackPower.magnitude > 0)
        {
            attackDirectionTimer = 0.0f;
        }
        else
        {
            attackDirectionTimer += Time.deltaTime;
        }

        if(attackDirectionTimer < attackDirectionResetTime)
        {
            if(attackPower.x > 0)
                LookRight();
            if(attackPower.x < 0)
                LookLeft();
        }
        else
        {
            if(rb.velocity.x > 0.0f)
                LookRight();
            if(rb.velocity.x < 0.0f)
                LookLeft();
        }
    }

    public void OnAttack(InputValue a_value)
    {
        attackInput = a_value.Get<Vector2>();
    }

    void AttackUpdate()
    {
        if(!canAttack)
            return;

        // The charge grows along the stick at attackPowerBuildSpeed per second. A full stick at
        // speed 4 reaches the minimum 0.2 in 0.05 s and the cap of 4 in one second.
        attackPower += attackInput * Time.deltaTime * attackPowerBuildSpeed;
        attackPower = Vector2.ClampMagnitude(attackPower, maxAttackPower);

        if(attackPower.magnitude > 0)
        {
            //Update direction guide
            attackDirectionSprite.gameObject.SetActive(true);
            // The guide sits 0.5 units from the mech along the charge, with its up axis rotated to
            // point along the charge direction.
            attackDirectionSprite.position = mechObject.transform.position + ((Vector3)attackPower.normalized * 0.5f);
            attackDirectionSprite.rotation = Quaternion.LookRotation(Vector3.forward, attackPower.normalized);
            SetAttackCharging(true);
        }

        //Attack Release
        if(attackPower.magnitude >= minAttackPower && attackInput.magnitude <= attackActivationRadius)
        {
            StartCoroutine(Attack());
        }

        // A flick too short to reach the minimum stops the charge particles but keeps the small
        // charge.
        if(attackPower.magnitude < minAttackPower && attackInput.magnitude <= attackActivationRadius)
        {
            SetAttackCharging(false);
        }

        //Helps with threshold activation
        if(attackPower.magnitude > 0 && Vector2.Dot(attackInput.normalized, attackPower.normalized) < attackDirectionResetThreshold) //if dot product says you're too far forward, you're too far forward.
        {
            resetAttackCoroutine = StartCoroutine(ResetAttack());
        }
    }

    IEnumerator Attack()
    {
        canAttack = false;

        SetAttackCharging(false);

        // Charges below half the cap are light and the rest heavy. With the default cap of 4, a
        // charge of 1.5 is light and 3 is heavy.
        if(attackPower.magnitude < maxAttackPower/2.0f)
        {
            PlayAnimtion("LightAttack");
            if(isHuman)
                mechSource.PlayOneShot(humanLAttack, attackReleaseTime);
            else
                mechSource.PlayOneShot(alienLAttack, attackReleaseTime);
        }
        else
        {
            PlayAnimtion("HeavyAttack");
            if(isHuman)
                mechSource.PlayOneShot(humanHAttack, attackReleaseTime);
            else
                mechSource.PlayOneShot(alienHAttack, attackReleaseTime);
        }

        if(resetAttackCoroutine != null)
            StopCoroutine(resetAttackCoroutine);

        //Attack
        Vector2 tempAttackPower = attackPower;
        attackPower = Vector2.zero;

        //Attack delay helps
        yield return new WaitForSeconds(attackHitDelay);

        //Raycast
        RaycastHit2D hit = Physics2D.Raycast(mechObject.transform.position, tempAttackPower, attackDistance, attackLayerMask);

        if(hit.transform != null)
        {
            // The struck collider is expected to sit on a child of the networked mech object, so
            // its parent is what gets sent to the server.
            GameObject target = hit.transform.parent.gameObject;

            if(target != null)
            {
                // Send the hit target from the caller to the server, which then targets the owning client.
                CmdTakeAttack(target, tempAttackPower);
            }
        }

        // The guide is hidden only after the hit delay, so it stays visible while the swing plays.
        attackDirectionSprite.gameObject.SetActive(false);

        yield return new WaitForSeconds(attackCooldown);

        canAttack = true;
    }

    IEnumerator ResetAttack()
    {
        // The recheck after the delay means a brief wobble of the stick does not wipe a charge.
        // Only a stick still misaligned or released clears it.
        yield return new WaitForSeconds(attackReleaseTime); //variable
        if(Vector2.Dot(attackInput.normalized, attackPower.normalized) < attackDirectionResetThreshold)
            attackPower = Vector2.zero;
    }

    [Command]
    public void CmdTakeAttack(GameObject a_target, Vector2 a_attackPower)
    {
        // Runs on the server. It finds the target's owning connection so the TargetRpc runs only
        // on the client that owns the struck mech.
        NetworkIdentity identity = a_target.GetComponent<NetworkIdentity>();
        TargetTakeAttack(identity.connectionToClient, a_attackPower);

    }

    [TargetRpc]
    public void TargetTakeAttack(NetworkConnection a_target, Vector2 a_attackPower)
    {
        // This runs on the victim's machine but through the attacker's component. The connection's
        // player object is used to reach the victim's own controller, which holds the body to
        // push.
        a_target.identity.gameObject.GetComponent<MechController>().TakeAttack(a_attackPower);
    }

    /// <summary>
    /// The impulse uses the multiplier from before this hit, and the multiplier grows afterwards.
    /// For example, a first hit of 4 with a multiplier of 1 pushes with 4, raises the multiplier to
    /// 1.4, and sets the bar to 8% (scale 0.08).
    /// </summary>
    public void TakeAttack(Vector2 a_attackPower)
    {
        //Knockback
        rb.AddForce(a_attackPower * knockbackMultiplier, ForceMode2D.Impulse);

        //Knockback multiplier
        knockbackMultiplier += knockbackIncrease * a_attackPower.magnitude;
        Dev.Console.Instance().LogText("Recieved attack, knockbackMultiplier = " + knockbackMultiplier);

        healthPercent = ((knockbackMultiplier - 1.0f) / maxKnockbackMultiplier) * 100.0f;
        
        if(isHuman)
            humanHealthRect.localScale = new Vector3(1, healthPercent/100.0f, 1);
        else
            alienHealthRect.localScale = new Vector3(1, healthPercent/100.0f, 1);

        // Runs even for the zero vector sent from the defence upgrade, so that path also plays the
        // hit animation, sound and particles.
        PlayHit(a_attackPower);
    }

    //	----------------------JUMP BOOST-----------------------
    //--------------------------------------------------------

    public void OnJump(InputValue a_value)
    {
        // Only a value of exactly 1 counts as pressed, and anything else counts as released.
        if(a_value.Get<float>() == 1.0f)
            jumpButtonActive = true;
        else
            jumpButtonActive = false;
    }

    //jump update
    void JumpUpdate() 
    {
        // Cleared each frame and set again only by Boost. It is then compared with the animator so
        // that only changes get sent.
        isBoosting = false;

        if(moveInput.y > leftStickJumpActivation)
            jumpStickActive = true;
        else
            jumpStickActive = false;

        //can either hold B or move up to do jumps
        if(jumpButtonActive || jumpStickActive)
        {
            //if grounded, do a jump
            if(currentState == State.GROUND && jumpOffCooldown && jumpReleased)
            {
                canBoost = false;
                Jump();
                jumpReleased = false;
            }
            //else, start boosting.
            else
            {
                //Prevents using bonus jumps as early boosts
                if(rb.velocity.y <= 0)
                    canBoost = true;

                // A ground jump leaves jumpReleased false, so holding straight through the apex
                // does not boost. The player must let go and press again in the air. After walking
                // off a ledge, a press while falling boosts at once.
                if(canBoost && jumpReleased)
                    Boost();
            }
        }

        if(!jumpButtonActive && !jumpStickActive)
            jumpReleased = true;

        // The animator is null until the faction setup RPC arrives.
        if(animator != null && isBoosting != animator.GetBool("Boosting"))
            SetBoostingAnim(isBoosting);
    }

    void Jump()
    {
        if(isHuman)
            secondSource.PlayOneShot(humanJump, attackReleaseTime);       
        else
            secondSource.PlayOneShot(alienJump, attackReleaseTime);     

        // A fixed upward impulse of 12, started together with the 0.5 s cooldown.
        rb.AddForce(Vector2.up * jumpForce, ForceMode2D.Impulse);
        StartCoroutine(JumpCooldown());
    }

    IEnumerator JumpCooldown()
    {
        jumpOffCooldown = false;
        yield return new WaitForSeconds(jumpCooldown); //variable
        jumpOffCooldown = true;
    }

    //boosting
    void Boost()
    {

        if(boostFuel > 0.0f)
        {
            isBoosting = true;
            
            // Applies boostForce × Time.deltaTime as an impulse each frame, which totals about 30
            // units of upward momentum per second of boosting.
            rb.AddForce(Vector2.up * boostForce * Time.deltaTime, ForceMode2D.Impulse);

            //decrease fuel over time
            boostFuel -= Time.deltaTime;
            float fuelPercent = (boostFuel / maxBoostFuel) * 100.0f;
            if(isHuman)
                humanFuelBar.localScale = new Vector3(1, fuelPercent/100.0f, 1);
            else
                alienFuelBar.localScale = new Vector3(1, fuelPercent/100.0f, 1);
            
        }
        else
        {
            // With an empty tank, clearing jumpReleased ends boosting until jump is released. The
            // tank refills only on ground.
            jumpReleased = false;
        }
    }

    //	----------------------
    //--------------------------------------------------------

    public void OnMove(InputValue a_value)
    {
        // After death, input is ignored and moveInput keeps its last value.
        if(!enabled)
            return;

        moveInput = a_value.Get<Vector2>();
    }

    void GroundUpdate() {

        Vector2 currentVelocity = rb.velocity;
        // The speed test uses total speed, so falling fast also counts. Above maxSpeed, drag of 2
        // slows the body, and steering is skipped for that step.
        if(currentVelocity.magnitude > maxSpeed)
        {
            rb.drag = groundDrag; //Encourages top speed?
            return;
        }
        rb.drag = 0.0f;

        currentVelocity = rb.velocity;
        // Each physics step moves horizontal speed 20% of the way to the stick target. With a full
        // stick and target 4 from rest: 0.8, then 1.44, then 1.95.
        Vector2 newVelocity = new Vector2(Mathf.Lerp(currentVelocity.x, moveInput.x * maxSpeed, groundAccel), currentVelocity.y);

        rb.velocity = newVelocity;

        if(animator != null)
            SetMoveSpeedAnim(Mathf.Abs(rb.velocity.x));
    }
    
    void AirUpdate() {
        Vector2 airMovement = moveInput;

        // Upward stick is ignored in the air because it already acts as jump. Downward input is
        // doubled.
        if(airMovement.y > 0)
            airMovement.y = 0;
        else
            airMovement.y *= dropForceMultiplier;

        rb.AddForce(airMovement * airForce);
    }

    void GroundCheck() {
        // A 0.4 × 0.1 box is swept 0.7 units down from the mech's position against ground layers
        // only.
        if (Physics2D.BoxCast(mechObject.transform.position, groundCheckSize, 0.0f, Vector2.down, groundCheckDistance, groundLayerMask).collider != null)
        {
            currentState = State.GROUND;
            SetGroundedAnim(true);
            boostFuel = maxBoostFuel;
            
            float fuelPercent = (boostFuel / maxBoostFuel) * 100.0f;
            if(isHuman)
                humanFuelBar.localScale = new Vector3(1, fuelPercent/100.0f, 1);
            else
                alienFuelBar.localScale = new Vector3(1, fuelPercent/100.0f, 1);

            // Ground contact clears drag here every frame, which overrides any airDrag set while
            // airborne.
            rb.drag = 0.0f; //Without this ground drag is too good, can't accelerate
        }
        else
        {
            currentState = State.AIR;
            SetGroundedAnim(false);
            // Air drag applies whenever the cast finds nothing below, including right after a
            // jump.
            rb.drag = airDrag;
        }
    }

    void LookLeft()
    {
        // Looking along negative z turns the object 180 degrees about its up axis, which mirrors
        // it in the 2D view.
        mechObject.transform.rotation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);
    }

    void LookRight()
    {
        mechObject.transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    public void OnRequestAttackUpgrade()
    {
        // No request is sent after death or once every level of that track has been bought.
        if(!enabled || GetComponent<Upgrades>().attack.Length <= attackLevel)
            return;

        CmdRequestUpgrade(UpgradeType.ATTACK, attackLevel, LobbyController.chosenFaction);

        workingUpgradeRect.gameObject.SetActive(true);
        // SetParent keeps world position by default. Saving and restoring localPosition keeps the
        // indicator's same offset under the new parent.
        Vector3 position = workingUpgradeRect.localPosition;
        if(isHuman)
            workingUpgradeRect.SetParent(humanAttackUpgradeBar.parent.parent);
        else
            workingUpgradeRect.SetParent(alienAttackUpgradeBar.parent.parent);
        workingUpgradeRect.localPosition = position;
    }

    public void OnRequestSpeedUpgrade()
    {
        if(!enabled || GetComponent<Upgrades>().speed.Length <= speedLevel)
            return;

        CmdRequestUpgrade(UpgradeType.SPEED, speedLevel, LobbyController.chosenFaction);

        workingUpgradeRect.gameObject.SetActive(true);
        Vector3 position = workingUpgradeRect.localPosition;
        if(isHuman)
            workingUpgradeRect.SetParent(humanSpeedUpgradeBar.parent.parent);
        else
            workingUpgradeRect.SetParent(alienSpeedUpgradeBar.parent.parent);
        workingUpgradeRect.localPosition = position;
    }

    public void OnRequestDefenceUpgrade()
    {
        if(!enabled || GetComponent<Upgrades>().defence.Length <= defenceLevel)
            return;

        CmdRequestUpgrade(UpgradeType.DEFENCE, defenceLevel, LobbyController.chosenFaction);

        workingUpgradeRect.gameObject.SetActive(true);
        Vector3 position = workingUpgradeRect.localPosition; 
        //You're gonna hate me for this, but...
        if(isHuman)
            workingUpgradeRect.SetParent(humanDefenceUpgradeBar.parent.parent);
        else
            workingUpgradeRect.SetParent(alienDefenceUpgradeBar.parent.parent);
        
        workingUpgradeRect.localPosition = position;
    }

    [Command]
    public void CmdRequestUpgrade(UpgradeType a_type, int a_level, Faction a_faction)
    {
        // Relays to every client, and RpcRequestUpgrade filters them by faction.
        RpcRequestUpgrade(a_type, a_level, a_faction);
    }

    //Faction lets this get sent to the right ui(because some singleton bullcrap)
    [ClientRpc]
    public void RpcRequestUpgrade(UpgradeType a_type, int a_level, Faction a_faction)
    {
        // Only clients whose local lobby faction matches act. Each hands the request to its own
        // local player object's DrillController, not to this mech.
        if(LobbyController.chosenFaction != a_faction)
            return;

        NetworkClient.connection.identity.gameObject.GetComponent<DrillController>().RecieveUpgradeRequirements(a_type, a_level);
    }

    /// <summary>
    /// a_level indexes the Upgrades arrays, and each case advances its own level count after
    /// applying the value.
    /// </summary>
    public void RecieveUpgrade(UpgradeType a_type, int a_level)
    {
        switch(a_type)
        {
            case UpgradeType.ATTACK:
            {
                float value = GetComponent<Upgrades>().attack[a_level].upgradePower;
                maxAttackPower += value;
                // Attack upgrades raise the cap by the value and the build speed by half of it. A
                // value of 1 gives a cap of 5, a speed of 4.5, and a heavy threshold of 2.5.
                attackPowerBuildSpeed += value*0.5f;
                attackLevel ++;
                UpdateUpgradeUI();
                break;
            }
            case UpgradeType.SPEED:
            {
                float value = GetComponent<Upgrades>().speed[a_level].upgradePower;
                // Ground and air targets use maxSpeed, but airDrag keeps the value computed in
                // Awake.
                maxSpeed += value;
                speedLevel++;
                UpdateUpgradeUI();
                break;
            }
            case UpgradeType.DEFENCE:
            {
                float value = GetComponent<Upgrades>().defence[a_level].upgradePower;
                // A zero-vector TakeAttack adds no impulse or multiplier but recomputes the health
                // bar from the lowered value.
                knockbackMultiplier -= value;
                TakeAttack(Vector2.zero); //This updates the health bar
                defenceLevel++;
                UpdateUpgradeUI();
                break;
            }
        }
    }

    /// <summary>
    /// Each bar's x scale is the level divided by that track's entry count. One of four upgrades
    /// gives 0.25.
    /// </summary>
    void UpdateUpgradeUI()
    {
        //ATTACK

        float attackPercent = ((float)attackLevel/GetComponent<Upgrades>().attack.Length) * 100.0f;

        if(isHuman)
            humanAttackUpgradeBar.localScale = new Vector3(attackPercent/100.0f, 1, 1);
        else
            alienAttackUpgradeBar.localScale = new Vector3(attackPercent/100.0f, 1, 1);

        //SPEED

        float speedPercent = ((float)speedLevel/GetComponent<Upgrades>().speed.Length) * 100.0f;

        if(isHuman)
            humanSpeedUpgradeBar.localScale = new Vector3(speedPercent/100.0f, 1, 1);
        else
            alienSpeedUpgradeBar.localScale = new Vector3(speedPercent/100.0f, 1, 1);

        //DEFENCE

        float defencePercent = ((float)defenceLevel/GetComponent<Upgrades>().defence.Length) * 100.0f;

        if(isHuman)
            humanDefenceUpgradeBar.localScale = new Vector3(defencePercent/100.0f, 1, 1);
        else
            alienDefenceUpgradeBar.localScale = new Vector3(defencePercent/100.0f, 1, 1);
    }

    /// <summary>
    /// Plays the clip on the owner at once, then relays it. The RPC skips the owner so the clip
    /// does not restart.
    /// </summary>
    private void PlayAnimtion(string a_anim)
    {
        animator.Play(a_anim);
        CmdPlayAnimtion(a_anim);
    }

    [Command]
    private void CmdPlayAnimtion(string a_anim)
    {
        RpcPlayAnimtion(a_anim);
    }

    [ClientRpc]
    private void RpcPlayAnimtion(string a_anim)
    {
        if(!hasAuthority)
        {
            animator.Play(a_anim);
        }
    }
    
    private void PlayHit(Vector2 a_attackPower)
    {
        animator.Play("OnHit");

        if(isHuman)
            mechSource.PlayOneShot(humanHit, attackReleaseTime);  
        else
            mechSource.PlayOneShot(alienHit, attackReleaseTime);  
            
        // Points the particle emitter from the mech toward the direction of the incoming attack.
        hitParticles.transform.LookAt(transform.position + (Vector3)a_attackPower);

        ParticleSystem.MainModule mainModule = hitParticles.main;
        // Particle speed scales with the hit strength. A hit of 4 emits at 10.
        mainModule.startSpeed = a_attackPower.magnitude * hitParticlesVelocityModifier;

        hitParticles.Play();

        CmdPlayHit(a_attackPower);
    }

    [Command]
    private void CmdPlayHit(Vector2 a_attackPower)
    {
        RpcPlayHit(a_attackPower);
    }

    [ClientRpc]
    private void RpcPlayHit(Vector2 a_attackPower)
    {
        if(!hasAuthority)
        {
            animator.Play("OnHit");
            //sound

            if(isHuman)
                mechSource.PlayOneShot(humanHit, attackReleaseTime);  
            else
                mechSource.PlayOneShot(alienHit, attackReleaseTime);  
            
            hitParticles.transform.LookAt(transform.position + (Vector3)a_attackPower);

            ParticleSystem.MainModule mainModule = hitParticles.main;
            mainModule.startSpeed = a_attackPower.magnitude * hitParticlesVelocityModifier;

            hitParticles.Play();
        }
    }

    /// <summary>
    /// Above 0.1 speed, the run clip is replayed whenever the source goes quiet, with pitch = speed
    /// × 0.05 + 0.5, so a speed of 4 gives 0.7. Below it, the run sound stops unless the thruster
    /// is using the same source.
    /// </summary>
    private void SetMoveSpeedAnim(float a_speed)
    {
        if(animator)
        {
            if(a_speed > attackReleaseTime)
            {
                if(!secondSource.isPlaying)
                {
                    if(isHuman)
                        secondSource.PlayOneShot(humanRun, 0.15f);
                    else
                        secondSource.PlayOneShot(alienRun, 0.15f);
                }
                secondSource.pitch = a_speed * attackActivationRadius + 0.5f;
            }
            else
            {   
                if(!isBoosting)
                    secondSource.Stop();
                
                secondSource.pitch = 1.0f;
            }  
            animator.SetFloat("MoveSpeed", a_speed);
            // GroundUpdate calls this every physics step on the ground, so one Command is sent per
            // step.
            CmdSetMoveSpeedAnim(a_speed);
        }
    }

    [Command]
    private void CmdSetMoveSpeedAnim(float a_speed)
    {
        RpcSetMoveSpeedAnim(a_speed);
    }
    
    [ClientRpc]
    private void RpcSetMoveSpeedAnim(float a_speed)
    {
        if(!hasAuthority && animator)
        {

            //will make the legs run in place for a while afte he stops
            if(a_speed > attackReleaseTime)
            {
                if(!secondSource.isPlaying)
                {
                    if(isHuman)
                        secondSource.PlayOneShot(humanRun, 0.15f);
                    else
                        secondSource.PlayOneShot(alienRun, 0.15f);
                }
                secondSource.pitch = a_speed * attackActivationRadius + 0.5f;
            }
            else
            {   
                if(!isBoosting)
                    secondSource.Stop();
                
                secondSource.pitch = 1.0f;
            }  
            animator.SetFloat("MoveSpeed", a_speed);
        }
    }

    private void SetGroundedAnim(bool a_grounded)
    {
        if(animator)
        {
            animator.SetBool("Grounded", a_grounded);
            // GroundCheck calls this every frame, so one Command is sent per frame whether or not
            // the value changed.
            CmdSetGroundedAnim(a_grounded);
        }
    }

    [Command]
    private void CmdSetGroundedAnim(bool a_grounded)
    {
        RpcSetGroundedAnim(a_grounded);
    }
    
    [ClientRpc]
    private void RpcSetGroundedAnim(bool a_grounded)
    {
        if(!hasAuthority && animator)
        {
            animator.SetBool("Grounded", a_grounded);
        }
    }

    /// <summary>
    /// JumpUpdate calls this only when isBoosting differs from the animator's Boosting flag.
    /// </summary>
    private void SetBoostingAnim(bool a_boosting)
    {
        if(animator)
        {
            if(a_boosting)
            {
                secondSource.pitch = 1.0f; //Needed as run changes pitch*******************************************

                if(isHuman)               
                    secondSource.PlayOneShot(humanThruster, 0.15f);
                else
                    secondSource.PlayOneShot(alienThruster, 0.15f);
                
            }
            else
                secondSource.Stop();

            animator.SetBool("Boosting", a_boosting);
            CmdSetBoostingAnim(a_boosting);
        }
    }

    [Command]
    private void CmdSetBoostingAnim(bool a_boosting)
    {
        RpcSetBoostingAnim(a_boosting);
    }
    
    [ClientRpc]
    private void RpcSetBoostingAnim(bool a_boosting)
    {
        if(!hasAuthority && animator)
        {
            if(a_boosting)
            {
                secondSource.pitch = 1.0f; //Needed as run changes pitch*******************************************

                if(isHuman)               
                    secondSource.PlayOneShot(humanThruster, 0.15f);
                else
                    secondSource.PlayOneShot(alienThruster, 0.15f);
                
            }
            else
                secondSource.Stop();

            animator.SetBool("Boosting", a_boosting);
        }
    }

    /// <summary>
    /// Called every frame while a charge exists, and each call also sends a Command.
    /// </summary>
    private void SetAttackCharging(bool a_emit)
    {
        if(a_emit)
        {
            if(!attackChargeParticles.isPlaying)
                attackChargeParticles.Play();

            ParticleSystem.MainModule mainModule = attackChargeParticles.main;
            mainModule.startColor = Color.Lerp(attackChargeParticleStartColor, attackChargeParticleEndColor, attackChargeParticleLerpTime); 

            // The lerp advances by dt × buildSpeed × 6 / maxAttackPower, which is 6 × dt by
            // default. Starting from -5, the tint begins shifting after about 0.83 s and is fully
            // red at 1 s.
            attackChargeParticleLerpTime += (Time.deltaTime * attackPowerBuildSpeed * attackParticleEndSpeed)/maxAttackPower;
        }
        else
        {
            attackChargeParticles.Stop();
            attackChargeParticleLerpTime = -5.0f; //Where the lerp will start from
        }

        CmdSetAttackCharging(a_emit);
    }

    [Command]
    private void CmdSetAttackCharging(bool a_emit)
    {
        RpcSetAttackCharging(a_emit);
    }
    
    [ClientRpc]
    private void RpcSetAttackCharging(bool a_emit)
    {
        if(!hasAuthority)
        {
            if(a_emit)
            {
                if(!attackChargeParticles.isPlaying)
                    attackChargeParticles.Play();

                ParticleSystem.MainModule mainModule = attackChargeParticles.main;
                mainModule.startColor = Color.Lerp(attackChargeParticleStartColor, attackChargeParticleEndColor, attackChargeParticleLerpTime); 

                // Each remote copy advances its own lerp with its local frame time and its own
                // field values.
                attackChargeParticleLerpTime += (Time.deltaTime * attackPowerBuildSpeed * attackParticleEndSpeed)/maxAttackPower;
            }
            else
            {
                attackChargeParticles.Stop();
                attackChargeParticleLerpTime = -5.0f; //Where the lerp will start from
            }
        }
    }

    [Command]
    private void CmdKillMech()
    {
        RpcKillMech();
    }

    [ClientRpc]
    private void RpcKillMech()
    {
        // Runs on every copy. It shows the explosion, hides the sprite, freezes the body, and
        // disables this component so Update and FixedUpdate stop.
        explosionParticles.Play();

        if(isHuman)
            humanMechSprite.SetActive(false);
        else
            alienMechSprite.SetActive(false);

        rb.constraints = RigidbodyConstraints2D.FreezeAll;
        enabled = false;

        // Every client's camera is pointed at the dead mech.
        Camera.main.GetComponent<CameraController>().SetTarget(mechObject.transform);

        Faction oppositeFaction = Faction.ALIEN;

        // A mech whose faction is HUMAN or was never set reports ALIEN, and only an ALIEN mech
        // reports HUMAN.
        if(mechFaction == Faction.ALIEN) oppositeFaction = Faction.HUMAN;

        Manager.Instance().RoundEnded(oppositeFaction);
    }

    /// <summary>
    /// Written only by GroundCheck, and read by FixedUpdate and JumpUpdate.
    /// </summary>
    private enum State
    {
        GROUND,
        AIR
    }
}

/*
 * Unity component for one board gem whose rules and looks are driven by a string stage held in
 * gStage. Assigning the stage property records the prior stage and calls visualizeStage, which
 * toggles tagged child objects, adjusts collider and rigidbody settings and rewrites the
 * TargetMeta type and kind. ProcessExplode either removes a removable gem, broadcasting messages
 * and running a coroutine that shrinks it and hands it to GemPool, or steps its stage down through
 * ChangeState. Cover and Uncover save and restore the kinematic flag and stage, while a bomb
 * counter drives a label that blinks while the count is between 0 and 3.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Gem : MonoBehaviour, IExplodable{

    /// <summary>
    /// Starts at -1, which SetBombCounter treats as no countdown, so the label does not blink.
    /// </summary>
    private int bombCount = -1;
    public string color;
    public GameObject[] explosionPrefabs;
    public GameObject pin;
    public GameObject lighter;
    public GameObject selector;
    public string[] gemColorNames;
    public Sprite[] colorSprite;
    public bool isKinematic;
    /// <summary>
    /// Written by Cover and read back by Uncover.
    /// </summary>
    private bool previousKinematic;
    private string gStage = "normal";
    /// <summary>
    /// Overwritten on every stage assignment, by Cover and at the end of ChangeState, so its
    /// initial value matters only if read before any of those.
    /// </summary>
    public string previousStage = "hearted";
    public TextMeshPro BombCountLabel;
    /// <summary>
    /// Particle instances are created lazily by the get methods and cached here; ChangeColor
    /// destroys them on a color change so the next get builds ones matching the new color.
    /// </summary>
    GameObject roundExplosureParticle;
    GameObject directExplosureParticle;
    /// <summary>
    /// Guards against starting a second blinkBombCounter coroutine while one is already running.
    /// </summary>
    private bool alreadyBlinking = false;
    

    /// <summary>
    /// Called each frame, this moves the given object 10 units per second along its local x axis.
    /// </summary>
    public void Move(GameObject go)
    {
        go.transform.Translate (Time.deltaTime * 10, 0, 0);
    }
    /// <summary>
    /// Both particles are built here, so the first explosion reuses cached instances instead of
    /// instantiating.
    /// </summary>
    void Start () {
        lighter.SetActive (false);
        selector.SetActive (false);
        visualizeStage ();
        getRoundExplosureParticle();
        getDirectExplosureParticle();
    }

    public void Select(){
        selector.SetActive (true);
    }
    public void Unselect(){
        selector.SetActive (false);
    }
    /// <summary>
    /// The stage and kinematic flag are saved before being replaced so Uncover can restore them;
    /// isKinematic true also makes FixedUpdate show the pin.
    /// </summary>
    public void Cover(){
        previousKinematic = isKinematic;
        previousStage = stage;
        stage = "covered";
        isKinematic = true;

    }
    /// <summary>
    /// Example: a normal gem covered and then uncovered returns to normal, and previousStage ends
    /// as "covered" because the setter records it. If Cover ran twice, previousStage is "covered"
    /// and the gem falls back to normal.
    /// </summary>
    public void Uncover(){
        isKinematic = previousKinematic;
        stage = previousStage != "covered" ? previousStage : "normal";
    }

    /// <summary>
    /// colorName must appear in gemColorNames, whose index selects the parallel entry in
    /// colorSprite; the sprite lives on the first child of the gemBody child.
    /// </summary>
    public void ChangeColor(string colorName){
        GameObject gemBody = gameUtils.GetChildWithTag (this.gameObject, "gemBody");
        GameObject target = gemBody.transform.GetChild (0).gameObject;

        target.GetComponent<SpriteRenderer> ().sprite = colorSprite [System.Array.IndexOf (gemColorNames, colorName)];
        if (roundExplosureParticle != null && color != colorName) {
            Destroy (roundExplosureParticle);
            Destroy (directExplosureParticle);
            roundExplosureParticle = directExplosureParticle = null;
        }
        color = colorName;
    }

    // find particle based on gem color and exploder meta
    GameObject getDirectExplosureParticle(){
        if (directExplosureParticle == null) {
            GameObject p = gameUtils.findPrefabByTargetMeta (explosionPrefabs, "direct", color);
            if (p == null) {
                directExplosureParticle = (GameObject)Instantiate (gameUtils.findPrefabByTargetMeta (explosionPrefabs, "direct", "red"));                
            } else {
                directExplosureParticle = (GameObject)Instantiate (p);
            }
            directExplosureParticle.transform.position = gameObject.transform.position;
            directExplosureParticle.transform.parent = gameObject.transform;
            directExplosureParticle.SetActive (false);
        }
        return directExplosureParticle;
    }
    /// <summary>
    /// Same lookup and fallback as getDirectExplosureParticle, but for the "round" prefab shown on
    /// every explosion.
    /// </summary>
    GameObject getRoundExplosureParticle(){
        if (roundExplosureParticle == null) {
            GameObject p = gameUtils.findPrefabByTargetMeta (explosionPrefabs, "round", color);
            if (p == null) {
                roundExplosureParticle = (GameObject)Instantiate (gameUtils.findPrefabByTargetMeta (explosionPrefabs, "round", "red"));                
            } else {
                roundExplosureParticle = (GameObject)Instantiate (p);
            }
            roundExplosureParticle.transform.position = gameObject.transform.position;
            roundExplosureParticle.transform.parent = gameObject.transform;
            roundExplosureParticle.SetActive (false);
        }
        return roundExplosureParticle;
    }

    /// <summary>
    /// Example: 4 or -1 stops blinking and leaves the label visible; 3, 2, 1 or 0 starts it.
    /// </summary>
    public void SetBombCounter(int num){
        bombCount = num;
        BombCountLabel.text = bombCount.ToString ();

        if (num <= 3 && num > -1) {
            startBombTween ();
        } else {
            stopBombTween ();
        }
    }
    /// <summary>
    /// Routing through SetBombCounter keeps the label and blinking in step; going from 4 to 3
    /// starts the blink.
    /// </summary>
    public int DecreaseBombCounter(int num = 1){
        bombCount -= num;
        SetBombCounter (bombCount);
        return bombCount;
    }
    public int IncreaseBombCounter(int num = 1){
        bombCount += num;
        SetBombCounter (bombCount);
        return bombCount;
    }
    public int GetBombCounter(){
        return bombCount;
    }
    /// <summary>
    /// tied, hooded, fungus, balloon, covered and hidden are not removable, so ProcessExplode calls
    /// ChangeState for them instead of removing them.
    /// </summary>
    public bool isRemovable(){
        return gStage == "normal" || gStage == "powered" || gStage == "rose" || gStage == "gybrid" || gStage == "hearted" || gStage == "bomb" || gStage == "super" || gStage == "rainbow";
    }
    /// <summary>
    /// A kinematic gem never shuffles; unlike isRemovable this includes tied and leaves out gybrid.
    /// </summary>
    public bool isShufflable(){
        return !isKinematic && ((gStage == "normal") || gStage == "tied" || gStage == "powered" || gStage == "rose" || gStage == "hearted" || gStage == "bomb" || gStage == "super" || gStage == "rainbow");
    }
    public bool isConnectable(){
        return gStage == "normal" || gStage == "tied" || gStage == "powered" || gStage == "gybrid" || gStage == "rose" || gStage == "hearted" || gStage == "bomb" || gStage == "super" || gStage == "rainbow";

    }
    /// <summary>
    /// Only hooded and fungus gems react to a neighbouring explosion.
    /// </summary>
    public bool isExplodeSensible(){
        return gStage == "hooded" || gStage == "fungus";
    }
    public bool isExplodeDistributable(){
        return (gStage == "normal") || gStage == "powered" || gStage == "rose" || gStage == "hearted" || gStage == "tied" || gStage == "bomb" || gStage == "super" || gStage == "rainbow";
    }
    public bool isActive(){
        return gStage != "hidden";
    }
    public bool isSuperBall(){
        return gStage == "super";
    }
    public bool isFungusProtected(){
        // fungus protected stage expired when ball-explosure occured on this gem
        return (gStage == "hooded") || gStage == "fungus" || gStage == "bomb" || gStage == "super" || gStage == "balloon" || gStage == "rainbow" || gStage == "covered";
    }
    /// <summary>
    /// Stages a fungus gem may return to when the fungus is cleared; any other prior stage makes
    /// ChangeState fall back to normal.
    /// </summary>
    private bool isFungusRestored(string pstage){
        return (pstage == "normal") || pstage == "tied" || pstage == "rose" || pstage == "powered" || pstage == "hearted" || pstage == "gybrid";
    }
    /// <summary>
    /// Every assignment, even of the same value, overwrites previousStage and reruns
    /// visualizeStage.
    /// </summary>
    public string stage{
        get { return gStage; }
        set { 
            previousStage = gStage;
            gStage = value; 
            visualizeStage();
        }
    }
    public void SetLighter(bool isEnable){
        lighter.SetActive (isEnable);
    }
    // ForceToRemove for booster
    // regardless of stage
    public void ProcessExplode(bool ForceToRemove = false){
        if (isRemovable () || ForceToRemove) {
            // The change to hidden is announced before the effect starts; the stage itself is not
            // set here, and GemPool.hideOneGem runs only at the end of explodeEffect.
            Messenger<string, string , Vector2>.Broadcast("GemStageChanged", gStage , "hidden" , new Vector2 (this.gameObject.transform.position.x, this.gameObject.transform.position.y));
            // Coroutines cannot start on an inactive object, so an inactive gem gets neither the
            // effect nor the ExplodeObject broadcast.
            if (this.gameObject.activeInHierarchy) {
                this.StartCoroutine ("explodeEffect");
    
                Messenger<ExplodeData>.Broadcast ("ExplodeObject", ExplodeData.InitWith ("gem", color, new Vector2 (gameObject.transform.position.x, gameObject.transform.position.y)));    
            }
        } else {

            ChangeState ();

        }
    }    
    /// <summary>
    /// Making the body kinematic and its collider a trigger stops physics from pushing the gem
    /// during the effect. A powered gem first shows the direct particle for 0.75 s, then every gem
    /// shrinks by 0.1 per step, with random 0.01 to 0.04 s waits, until the scale reaches about
    /// 0.1.
    /// </summary>
    IEnumerator explodeEffect(){
        gameObject.GetComponent<Rigidbody2D> ().isKinematic = true;
        gameObject.GetComponent<Collider2D> ().isTrigger = true;
        
        if (gStage == "powered") {
            getDirectExplosureParticle ().SetActive (true);
            yield return new WaitForSeconds (0.75f);
            getDirectExplosureParticle ().SetActive (false);
        }
        getRoundExplosureParticle().SetActive(true);
        float scale = 1f;
        while (scale > 0.1f) {
            scale -= 0.1f;
            gameObject.transform.localScale = new Vector3 (scale, scale, 1);
            yield return new WaitForSeconds (gameUtils.RandomFloatInRange(0.01f, 0.04f));
        }
        getRoundExplosureParticle().SetActive(false);
        GemPool.hideOneGem (this.gameObject);
    }


    /// <summary>
    /// A bomb first becomes rose, which the switch then leaves as is. Fungus returns to the stage
    /// it covered when isFungusRestored allows it, hooded becomes tied and tied becomes normal.
    /// Example: hooded broadcasts ("hooded", "tied"). A stage the switch does not handle broadcasts
    /// the same stage as both old and new.
    /// </summary>
    public void ChangeState(){
        string _previousStage = gStage;
        if (gStage == "bomb"){
            stage = "rose";
        }
        switch (gStage) {
            case "fungus":
                // Here previousStage still holds the stage the setter recorded when fungus was
                // applied.
                stage = isFungusRestored (previousStage) ? previousStage : "normal";
                break;
            case "hooded":
                stage = "tied";
                break;
            case "tied":
                stage = "normal";
                break;
            default:
                break;
        }
        // Resets previousStage to the stage before this call, so after two setter calls (bomb then
        // rose) it still reads "bomb".
        previousStage = _previousStage;
        Messenger<string, string , Vector2>.Broadcast("GemStageChanged", previousStage , gStage , new Vector2 (this.gameObject.transform.position.x, this.gameObject.transform.position.y));
    }

    // for fungus spread
    public bool isInContectWith(GameObject go){
        // Always returns false, whatever the argument.
        return false;
    }

    // used for hint
    public bool isMatchColor(string value){
        if (!isConnectable ())
            return false;
        
        if (value == "any") {
            return true;
        } else if (color == value) {
            return true;
        } else {
            return false;
        }
    }
    // result will be same when come and go
    // so use isMatchColor
    public bool isMatchabgeWithGem(Gem target){
        if (color == "any" && isConnectable() && target.isConnectable()) {
            return true;
        }   
        if (target.color == "any" && isConnectable() && target.isConnectable()) {
            return true;
        }      
        if (target.stage == "super" && stage != "fungus"){
            return true;
        }
        return isMatchColor (target.color);
    }

    private void visualizeStage(){
        // Every stage other than fungus resets the scale, hides all overlay children and restores
        // the default 0.26 radius and free rotation before enabling its own parts. Fungus skips
        // all of this, so the fungus grows over the current look.
        if (gStage != "fungus") { // reload fungus Attack for optimize
            this.gameObject.transform.localScale = new Vector3 (1, 1, 1);
            gameUtils.GetChildWithTag (this.gameObject, "tie").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "hood").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "balloon").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "fungus").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "label").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "cover").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "rainbow").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "power").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "bomb").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "super").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "gybrid").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "rose").SetActive(false);
            gameUtils.GetChildWithTag (this.gameObject, "gemBody").SetActive(false);

            gameObject.GetComponent<CircleCollider2D>().radius = 0.26f;
            gameObject.GetComponent<Rigidbody2D>().fixedAngle = false;

            switch (gStage) {
                case "hooded":
                    gameObject.GetComponent<CircleCollider2D>().radius = 0.31f;
                    gameUtils.GetChildWithTag (this.gameObject, "hood").SetActive(true);
                    break;
                case "powered":
                    gameUtils.GetChildWithTag (this.gameObject, "power").SetActive(true);
                    gameUtils.GetChildWithTag (this.gameObject, "gemBody").SetActive(true);
                    break;
                case "fungus":
                    break;
                case "hearted":
                    gameUtils.GetChildWithTag (this.gameObject, "label").SetActive(true);
                    gameUtils.GetChildWithTag (this.gameObject, "gemBody").SetActive(true);
                    break;
                case "covered":
                    gameUtils.GetChildWithTag (this.gameObject, "cover").SetActive(true);
                    gameUtils.GetChildWithTag (this.gameObject, "gemBody").SetActive(true);
                    break;
                case "rainbow":
                    gameUtils.GetChildWithTag (this.gameObject, "rainbow").SetActive(true);
                    gameUtils.GetChildWithTag (this.gameObject, "gemBody").SetActive(true);
                    break;
                case "gybrid":
                    // Setting stage to gybrid, super or balloon overwrites color, so the gem's
                    // original color is lost.
                    color = "any";
                    gameUtils.GetChildWithTag(this.gameObject, "gybrid").SetActive(true);
                    break;
                case "super":
                    color = "none";
                    gameUtils.GetChildWithTag(this.gameObject, "super").SetActive(true);
                    break;
                case "balloon":
                    color = "none";
                    // A balloon gets fixed rotation, a raised collider center and negative gravity
                    // so it floats upward.
                    gameObject.GetComponent<Rigidbody2D>().fixedAngle = true;
                    gameObject.GetComponent<CircleCollider2D>().center = new Vector2(0f, 0.03f);
                    gameObject.GetComponent<Rigidbody2D>().gravityScale =  - 3f;
                    gameUtils.GetChildWithTag (this.gameObject, "balloon").SetActive(true);
                    break;
                case "tied":
                    gameObject.GetComponent<CircleCollider2D>().radius = 0.28f;
                    gameUtils.GetChildWithTag (this.gameObject, "tie").SetActive(true);
                    gameUtils.GetChildWithTag(this.gameObject, "gemBody").SetActive(true);
                    break;
                case "normal":
                    gameUtils.GetChildWithTag(this.gameObject, "gemBody").SetActive(true);
                    break;
                case "bomb":
                    gameObject.GetComponent<Rigidbody2D>().fixedAngle = true;
                    gameUtils.GetChildWithTag(this.gameObject, "bomb").SetActive(true);
                    gameUtils.GetChildWithTag(this.gameObject, "gemBody").SetActive(true);
                    break;
                case "rose":
                    gameUtils.GetChildWithTag(this.gameObject, "rose").SetActive(true);
                    gameUtils.GetChildWithTag(this.gameObject, "gemBody").SetActive(true);
                    break;
                case "hidden":
                    // Deactivation is delayed a frame by hideGem.
                    this.StartCoroutine ("hideGem");
                    break;
            }
        }else {
            if (gameObject.activeInHierarchy) {
                this.StartCoroutine ("fungusAttack");
            }
        }
        // Only a normal gem is identified by its color; every other stage is identified by the
        // stage name.
        if (gStage == "normal") {
            gameObject.GetComponent<TargetMeta> ().type = "gem";
            gameObject.GetComponent<TargetMeta> ().kind = color;
        } else {
            gameObject.GetComponent<TargetMeta> ().type = "stage";
            gameObject.GetComponent<TargetMeta> ().kind = gStage;
        }
    }

    /// <summary>
    /// Each 0.05 s tick grows x and y by a random 0.1 to 0.3, clamped at 0.5, and raises alpha by
    /// 0.03 from 0.5. Since each step adds at least 0.1, both axes reach 0.5 within five ticks,
    /// when alpha is at most 0.65; alpha is then forced to 1.
    /// </summary>
    IEnumerator fungusAttack(){
        GameObject fungus =  gameUtils.GetChildWithTag (this.gameObject, "fungus");
        float x = 0;
        float y = 0;
        float a = 0.5f;
        fungus.transform.localScale = new Vector3 (x, y, 1);
        gameUtils.GetChildWithTag (this.gameObject, "fungus").SetActive(true);
        while (x < 0.5f || y < 0.5f) {
            yield return new WaitForSeconds (0.05f);
            x += gameUtils.RandomFloatInRange(0.1f, 0.3f);
            y += gameUtils.RandomFloatInRange(0.1f, 0.3f);
            a += 0.03f;
            if (x > 0.5f) {
                x = 0.5f;
            }
            if (y > 0.5f) {
                y = 0.5f;
            }
            if (a > 1) {
                a = 1;
            }
            fungus.transform.localScale = new Vector3 (x, y, 1);
            fungus.GetComponent<SpriteRenderer> ().color = new Color (1, 1, 1, a);
        }
        gameObject.GetComponent<CircleCollider2D>().radius = 0.28f;
        fungus.GetComponent<SpriteRenderer> ().color = new Color (1, 1, 1, 1);
        Sound.Play ("fungusAttack", 1f);
        yield return null;
    }

    /// <summary>
    /// Waiting one frame lets the rest of visualizeStage finish before the object is deactivated
    /// and moved off the board to y = 20.
    /// </summary>
    IEnumerator hideGem(){
        yield return null;
        gameObject.SetActive (false);
        gameObject.transform.position = new Vector3 (0, 20, 0);
    }
    void startBombTween(){
        if (!alreadyBlinking) { 
            StartCoroutine ("blinkBombCounter");    
            alreadyBlinking = true;
        }
    
    }
    /// <summary>
    /// The label is re-enabled so stopping mid-blink never leaves it hidden.
    /// </summary>
    void stopBombTween(){
        BombCountLabel.GetComponent<MeshRenderer> ().enabled = true;
        alreadyBlinking = false;
        StopCoroutine ("blinkBombCounter");
    }
    /// <summary>
    /// Loops until stopBombTween stops it: hidden for 0.2 s, then shown for 1.2 s.
    /// </summary>
    IEnumerator blinkBombCounter() {
        
        while(true) {
            BombCountLabel.GetComponent<MeshRenderer> ().enabled = false;
            yield return new WaitForSeconds (0.2f);
            BombCountLabel.GetComponent<MeshRenderer> ().enabled = true;
            yield return new WaitForSeconds (1.2f);
        }

    }
    /// <summary>
    /// The pin mirrors isKinematic on every physics step, so Cover and Uncover show and hide it
    /// without touching it directly.
    /// </summary>
    void FixedUpdate(){
        pin.SetActive (isKinematic);
    }
}

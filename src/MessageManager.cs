/*
 * Mirrors finished Fungus Say lines into a phone-style message history. While enabled it listens
 * to every command Fungus executes; for each Say it starts a coroutine that waits for the command
 * to finish, strips {…} markup from the line and stores the line with its character's display
 * name. CopyToHistory then picks that character's bubble prefab, fills its MessageText child and
 * parents it under messageParent, after which the typing box is cleared. Lines from other
 * characters, or with no character, are logged and skipped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Fungus;
using System.Text.RegularExpressions;

// Manages the message texts on the phone
public class MessageManager : MonoBehaviour
{
    [SerializeField] public Flowchart flowchart;
    [SerializeField] public Transform messageParent;
    
    [SerializeField] public GameObject messageBlockGrosvenerPrefab;
    [SerializeField] public GameObject messageBlockNacirPrefab;
    [SerializeField] public GameObject messageBlockMartenPrefab;
    [SerializeField] public GameObject messageBlockEllePrefab;
    [SerializeField] public GameObject messageBlockAmariPrefab;
    [SerializeField] public GameObject messageBlockHarryPrefab;
    
    [SerializeField] public Text typingBoxText;
    
    IEnumerator coroutineOnExecutionFinish;
    
    string currCharacterName = "noCharacter";

    string currText = "noneBeingSaid";

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means a disabled or destroyed manager stops
    /// receiving command events.
    /// </summary>
    private void OnEnable(){
        // Listens in on commands, happens to be where we will create the message boxes.
        
        BlockSignals.OnCommandExecute += OnCommandExecute;

    }
    private void OnDisable(){

        BlockSignals.OnCommandExecute -= OnCommandExecute;
        
    }

    void Start(){
        
    }
    void Update(){
        
    }

    void OnCommandExecute(Block block, Command command, int commandIndex, int maxCommandIndex){
        // Exact type test, so a command whose type derives from Say does not match.
        if(command.GetType() == typeof(Say)){

            // Each Say gets its own coroutine; the field only keeps the most recent one.
            coroutineOnExecutionFinish = CopyToHistoryOnExecutionFinish(command);
            StartCoroutine(coroutineOnExecutionFinish);

        }
    }

    public IEnumerator CopyToHistoryOnExecutionFinish(Command command){
        // Polled once per frame until the Say stops executing, so the line reaches the history
        // only after the command has finished.
        while (command.IsExecuting) {
            yield return null;
        }

        currText = ParseOutHyper(((Say)command).GetStandardText());
        // The character's display name selects the bubble prefab. A Say without one, such as narration, is not shown.
        currCharacterName = ((Say)command)._Character != null ? ((Say)command)._Character.NameText : "noCharacter";

        // CopyToHistory reads the two fields set just above, so they must be assigned first.
        CopyToHistory();
        ClearCurrentTyping();
    }

    public void CopyToHistory(){

        GameObject messageBlockPrefab;

        switch(currCharacterName){

            case "Det. Grosvenor":
                messageBlockPrefab = messageBlockGrosvenerPrefab;
                break;

            case "Det. Nacir":
                messageBlockPrefab = messageBlockNacirPrefab;
                break;

            case "Marten":
                messageBlockPrefab = messageBlockMartenPrefab;
                break;

            case "Elle Lo":
                messageBlockPrefab = messageBlockEllePrefab;
                break;
            
            case "Amari":
                messageBlockPrefab = messageBlockAmariPrefab;
                break;
            
            case "Harry":
                messageBlockPrefab = messageBlockHarryPrefab;
                break;
                
            default:
                Debug.Log("Bad character name being passed to chat history creation, presumed auxiliary character, not displaying it.");
                return;

        }
        
        GameObject newHistoryBlock = Instantiate(messageBlockPrefab, messageParent);
        
        // The search includes the block's root; only the first object named MessageText receives
        // the text, and a prefab without one gets none.
        Transform[] allchildren = newHistoryBlock.GetComponentsInChildren<Transform>();

        foreach(Transform child in allchildren){

            if(child.gameObject.name == "MessageText"){
                
                child.GetComponent<UnityEngine.UI.Text>().text = currText;
                break;

            }

        }

    }

    public void ClearCurrentTyping(){
        typingBoxText.text = string.Empty;
    }

    private string ParseOutHyper(string s)
    {
    
        // The lazy match removes each {…} span on its own: Hello {b}there{/b} becomes Hello there.
        // A span broken across lines is left in, since . does not match a newline here.
        Regex regex = new Regex("{.*?}");

        return regex.Replace(s, string.Empty);
    }

    public void ClearChatBlocks()
    {
        //Removes all message objects from content panel
        foreach(Transform child in messageParent){
            // Destroy takes effect at the end of the frame, so the children are still listed until
            // then.
            Destroy(child.gameObject);
        }

    }
    
}

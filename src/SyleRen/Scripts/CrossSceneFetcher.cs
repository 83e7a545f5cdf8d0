/*
 * Copies references to objects found by tag in any loaded scene into Fungus flowchart variables,
 * so flowchart commands can drive objects that live in other scenes. FetchXSceneAnims must run
 * after those scenes have loaded; each tag is handled on its own, and a tag with no active object
 * leaves its variable unchanged.
 */
using UnityEngine;
using Fungus;
using FMODUnity;

namespace SyleRen.Scripts
{
    public class CrossSceneFetcher : MonoBehaviour
    {
        [SerializeField]
        public Flowchart flowchart;

        private Animator _tunnelAnim;
        private AnimatorVariable _tunnelAnimatorVariable;

        private Animator _grosvenorAnim;
        private AnimatorVariable _grosvenorAnimatorVariable;

        private Animator _nacirAnim;
        private AnimatorVariable _nacirAnimatorVariable;

        private GameObject _carObj;
        private GameObjectVariable _carObjVariable;
        
        public void FetchXSceneAnims()
        {
            if(GameObject.FindWithTag("Grosvenor") != null)
            {
                _grosvenorAnim = GameObject.FindWithTag("Grosvenor").GetComponent<Animator>();
                // The flowchart must define an Animator variable with this exact key; the Animator
                // is taken from the tagged object itself, not from its children.
                _grosvenorAnimatorVariable = flowchart.GetVariable<AnimatorVariable>("grosvenorAnim");
                _grosvenorAnimatorVariable.Value = _grosvenorAnim;
            }

            if(GameObject.FindWithTag("CameraStateDriver") != null)
            {
                _tunnelAnim = GameObject.FindWithTag("CameraStateDriver").GetComponent<Animator>();
                _tunnelAnimatorVariable = flowchart.GetVariable<AnimatorVariable>("ActiveCameraAnim");
                _tunnelAnimatorVariable.Value = _tunnelAnim;
            }

            if(GameObject.FindWithTag("Nacir") != null)
            {
                _nacirAnim = GameObject.FindWithTag("Nacir").GetComponent<Animator>();
                _nacirAnimatorVariable = flowchart.GetVariable<AnimatorVariable>("nacirAnim");
                _nacirAnimatorVariable.Value = _nacirAnim;
            }

            if(GameObject.FindWithTag("Car") != null)
            {
                // Unlike the blocks above, the object itself is stored rather than one of its
                // components, in a GameObject variable named carObj.
                _carObj = GameObject.FindWithTag("Car");
                _carObjVariable = flowchart.GetVariable<GameObjectVariable>("carObj");
                _carObjVariable.Value = _carObj;
            }
        }
    }
}

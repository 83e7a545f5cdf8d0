// Stand-in for Fungus, the flowchart story engine: only what src/ and the example call. A Block runs
// its commands in order as a coroutine; a Say shows its line (printed) and continues at once.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandInfoAttribute : Attribute
    {
        public CommandInfoAttribute(string category, string commandName, string helpText) { }
    }

    public class Command : MonoBehaviour
    {
        public bool IsExecuting { get; set; }
        public virtual void OnEnter() { }
        public virtual void Continue() => IsExecuting = false;
    }

    public static class BlockSignals
    {
        public delegate void CommandExecuteHandler(Block block, Command command, int commandIndex, int maxCommandIndex);
        public static event CommandExecuteHandler OnCommandExecute;

        public static void DoCommandExecute(Block block, Command command, int commandIndex, int maxCommandIndex) =>
            OnCommandExecute?.Invoke(block, command, commandIndex, maxCommandIndex);
    }

    public class Block : MonoBehaviour
    {
        public List<Command> CommandList = new List<Command>();

        public IEnumerator Execute()
        {
            for (int i = 0; i < CommandList.Count; i++)
            {
                Command command = CommandList[i];
                command.IsExecuting = true;
                BlockSignals.DoCommandExecute(this, command, i, CommandList.Count);
                command.OnEnter();
                while (command.IsExecuting) yield return null;
            }
        }
    }

    public class Character : MonoBehaviour
    {
        [SerializeField] protected string nameText;
        public virtual string NameText => nameText;
    }

    public class Say : Command
    {
        [SerializeField] protected Character character;
        [SerializeField] protected string storyText = "";

        public virtual Character _Character => character;
        public virtual string GetStandardText() => storyText;

        /// <summary>
        /// Prints the line and continues at once in this stub; a Fungus Say shows it in a dialog
        /// and, by default, waits for a click first.
        /// </summary>
        public override void OnEnter()
        {
            Debug.Log($"Say: {character?.NameText}: {storyText}");
            Continue();
        }
    }

    public class Flowchart : MonoBehaviour
    {
        public List<Variable> Variables = new List<Variable>();

        public T GetVariable<T>(string key) where T : Variable => Variables.Find(v => v.key == key) as T;
    }

    public abstract class Variable : MonoBehaviour
    {
        public string key;
        public abstract object GetValue();
    }

    public abstract class VariableBase<T> : Variable
    {
        public T Value { get; set; }
        public override object GetValue() => Value;
    }

    public class AnimatorVariable : VariableBase<Animator> { }

    public class GameObjectVariable : VariableBase<GameObject> { }
}

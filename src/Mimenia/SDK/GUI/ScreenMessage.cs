/*
 * Shows short-lived text messages. Each ShowMessage call clones the text prefab under this object,
 * queues it and starts a coroutine. The coroutine waits timeToFade seconds, fades the text's alpha
 * over fadeTime, then dequeues and destroys it. Only the first component to wake sets Instance and
 * gets a queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class ScreenMessage : MonoBehaviour
    {
        public static ScreenMessage Instance { get; private set; }
        
        public float timeToFade;
        public float fadeTime;
        private Transform messagesContainer;
        [SerializeField] Text messagePrefab;
        Queue<Text> onScreenMessagesQueue;

        const int MAX_MESSAGES = 10;

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                onScreenMessagesQueue = new Queue<Text>();
                messagesContainer = transform;
            }
        }
        public void ShowMessage(string message)
        {
            Text messageObject = Instantiate(messagePrefab);
            onScreenMessagesQueue.Enqueue(messageObject);
            messageObject.transform.parent = messagesContainer;
            messageObject.text = message;
            messageObject.transform.localScale = Vector3.one;

            StartCoroutine(DelayMessageFade(messageObject));
            // With MAX_MESSAGES 10, the eleventh live message makes Count 11, and the oldest is
            // destroyed at once.
            if (onScreenMessagesQueue.Count > MAX_MESSAGES) // if we over messages limit
            {
                Text firstMessage = onScreenMessagesQueue.Dequeue();
                Destroy(firstMessage.gameObject);
            }
        }
        IEnumerator DelayMessageFade(Text messageObject)
        {
            yield return new WaitForSeconds(timeToFade);
            if (messageObject != null) messageObject.CrossFadeAlpha(0, fadeTime, true);
            yield return new WaitForSeconds(fadeTime);
            // Unity's overloaded null test is true for a destroyed object, so a message already
            // removed by the cap skips the second dequeue.
            if (messageObject != null)
            {
                onScreenMessagesQueue.Dequeue();
                Destroy(messageObject.gameObject);
            }
        }
    }
}

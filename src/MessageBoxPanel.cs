/*
 * Rebuilds the message list on every open: old rows are destroyed, then one MessageRow is
 * instantiated for each Message in the metadata list.
 */
using System.Collections.Generic;
using UnityEngine;



public class MessageBoxPanel : Page
{
    [SerializeField] private MessageRow messageRow;
    [SerializeField] private Transform messagesContainer;
    

    public override void Open(Data data = null)
    {
        base.Open(data);

        EmptyContent();
        
        // Null data or metadata leaves the list empty, because the old rows are already cleared.
        if (data == null || data.metadata == null)
            return;

        var messages = (List<Message>)data.metadata;

        for (int i = 0; i < messages.Count; i++)
        {
            GenerateContent(messages[i]);
        }
    }

    private void EmptyContent()
    {
        for (int i = 0; i < messagesContainer.childCount; i++)
        {
            // Destroy takes effect at frame end, so child indices stay stable while this loop
            // runs.
            Destroy(messagesContainer.GetChild(i).gameObject);
        }
    }

    private void GenerateContent(Message message)
    {
        var newMessageRow = Instantiate(messageRow, messagesContainer);
        newMessageRow.Init((Message.Type)message.type, message.sender_id, message.sender, message.text);
    }


}

/*
 * Popup that edits the player's display name or avatar, chosen by the serialized type. A rename is
 * checked for length and pattern; on failure a localized error is shown and the popup stays open.
 * On success the account is updated on the server, the popup hides and the header refreshes.
 */
using System.Collections;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpdateProfilePopup : Popup
{
    enum Type {
        displayName,
        avatarURL
    }
    [SerializeField] Type type;
    [SerializeField] TMP_InputField inputText;
    [SerializeField] RTLTMPro.RTLTextMeshPro fixedText, errorText;
    [SerializeField] Button closeButton;

    public override void Show(Data data)
    {
        base.Show(data);
        closeButton?.gameObject.SetActive(data.closable);
    }
    public async void UpdateProfile(GameObject sender)
    {
        var isValid = true;
        if (type == Type.displayName)
        {
            // Lengths 3 to 15 pass here, which matches the pattern's first character plus 2 to 14
            // more.
            if (inputText.text.Length > 2 && inputText.text.Length < 16)
            {
                if (ValidateName(inputText.text))
                {
                    await Singleton<NakamaConnection>.Instance.UpdateAccount(new AbstractAccount { display_name = inputText.text });
                    errorText.text = "";
                    isValid = true;
                }
                else
                {
                    errorText.text = "popup_rename_is_not_valid".L();
                    isValid = false;
                }
            }
            else
            {
                errorText.text = "popup_rename_out_of_range".L();
                isValid = false;
            }
        }
        else if (type == Type.avatarURL)
        {
            // Avatar changes skip validation and take the value from the clicked object's name
            // after its first seven characters.
            await Singleton<NakamaConnection>.Instance.UpdateAccount(new AbstractAccount { avatar_url = sender.name.Substring(7) });
        }
        if(isValid)
        {
            Hide();
            Navigator.instance.UpdateHeader();
        }
    }

    private IEnumerator HideError()
    {
        yield return new WaitForSeconds(2);
        errorText.text = "";
    }
    public void UpdateText() {
        fixedText.text = inputText.text;        
    }

    private bool ValidateName(string text)
    {
        // The first character must be a Latin letter or fall in the آ-ی range. The rest may also
        // use digits 0-9 or ۰-۹, hyphen and underscore, so "1ab" fails.
        return Regex.IsMatch(text, "^[a-zA-Zآ-ی][-_آ-یa-zA-Z0-9۰-۹]{2,14}$");
    }
}

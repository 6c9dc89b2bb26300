/*
 * Drives the ranking popup. A player is sent either to a custom sign-up or login panel or straight
 * to a nickname panel. Submitting a nickname uploads game data and a rank entry with the saved
 * trust score, then refreshes the board. The board shows ranked nicknames and scores in fixed
 * label lists, along with the player's own saved trust.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class RankingManager : MonoBehaviour
{
    [Header("랭킹보드")]
    [SerializeField]
    private List<TextMeshProUGUI> nickNames = new List<TextMeshProUGUI>();
    [SerializeField]
    private List<TextMeshProUGUI> scores = new List<TextMeshProUGUI>();

    [SerializeField]
    private TextMeshProUGUI currentScore;

    // 닉네임 입력창
    [SerializeField]
    private TMP_InputField TMP_nickNameInputField;
    [SerializeField]
    private GameObject GO_nickNameRankInsert;

    // 로그인
    [SerializeField]
    private GameObject GO_logIn;
    [SerializeField]
    private TMP_InputField TMP_idInputField;
    [SerializeField]
    private TMP_InputField TMP_pwInputField;

    [SerializeField]
    private GameObject GO_warningText;
    [SerializeField]
    private TextMeshProUGUI TMP_warningText;

    //로그인
    public void OnRankInsertClick()
    {
        BackEnd.Backend.BMember.Logout(); //임시 로그아웃

        if (!string.IsNullOrEmpty(BackEnd.Backend.UserInDate))
        {
            Debug.Log("로그인 상태 - 닉네임: " + BackEnd.Backend.UserNickName);

            if (BackEnd.Backend.UserNickName != null)
            {
                TMP_nickNameInputField.text = BackEnd.Backend.UserNickName;
            }

            GO_nickNameRankInsert.SetActive(true);
        }
        else
        {
            Debug.Log("로그인 안 된 상태");
            // The warning text is hidden each time the login panel opens, so an old message is not
            // carried over.
            GO_warningText.SetActive(false);
            GO_logIn.SetActive(true);
        }
    }

    /// <summary>
    /// 커스텀 회원가입
    /// </summary>
    public void OnSignUpClick()
    {
        string id = TMP_idInputField.text;
        string pw = TMP_pwInputField.text;

        if (BackendLogin.Instance.CustomSignUp(id, pw))
        {
            // A successful sign-up is followed by a login with the same id and password; the
            // nickname panel opens only if both succeed.
            if (BackendLogin.Instance.CustomLogin(id, pw))
            {
                GO_logIn.SetActive(false);

                if (BackEnd.Backend.UserNickName != null)
                {
                    TMP_nickNameInputField.text = BackEnd.Backend.UserNickName;
                }

                GO_nickNameRankInsert.SetActive(true);
            }
        }
        else
        {
            // On failure the sign-up is sent again directly to read its status code and message;
            // only a 409 mentioning a duplicated custom id shows the warning.
            var bro = BackEnd.Backend.BMember.CustomSignUp(id, pw);
            if (bro.GetStatusCode() == "409" && bro.GetMessage().Contains("Duplicated customId"))
            {
                Debug.LogError("이미 사용 중인 아이디입니다.");
                TMP_warningText.text = "이미 사용 중인 아이디입니다.";
                GO_warningText.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 커스텀 로그인
    /// </summary>
    public void OnLoginClick()
    {
        string id = TMP_idInputField.text;
        string pw = TMP_pwInputField.text;

        if (BackendLogin.Instance.CustomLogin(id, pw))
        {
            GO_logIn.SetActive(false);

            if (BackEnd.Backend.UserNickName != null)
            {
                TMP_nickNameInputField.text = BackEnd.Backend.UserNickName;
            }

            GO_nickNameRankInsert.SetActive(true);
        }
        else
        {
            var bro = BackEnd.Backend.BMember.CustomLogin(id, pw);

            // Only a 401 caused by a bad id or password shows the warning; any other failure
            // leaves the panel unchanged.
            if (bro.GetStatusCode() == "401")
            {
                if (bro.GetMessage().Contains("bad customId") || bro.GetMessage().Contains("bad customPassword"))
                {
                    Debug.LogError("아이디 또는 비밀번호가 일치하지 않습니다.");
                    TMP_warningText.text = "아이디 또는 비밀번호가 일치하지 않습니다.";
                    GO_warningText.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// 닉네임 생성
    /// </summary>
    public void OnInsertClick()
    {
        // Whitespace-only input is ignored and the panel stays open; the nickname itself is sent
        // untrimmed.
        if (TMP_nickNameInputField.text.Trim() != "")
        {
            GO_nickNameRankInsert.SetActive(false);

            // The nickname is updated first, then game data and the rank entry are inserted, and
            // the board is reloaded last so it reads the ranking after the insert.
            BackendLogin.Instance.UpdateNickname(TMP_nickNameInputField.text);

            BackendGameData.Instance.GameDataInsert();
            BackendRank.Instance.RankInsert(SaveManager.GetSavedTrust());

            SetRankingBoard();
        }
    }

    /// <summary>
    /// 로그인 여부 확인
    /// </summary>
    public bool IsLoggedIn()
    {
        // Backend.UserInDate 가 비어 있으면 비로그인 상태
        return !string.IsNullOrEmpty(BackEnd.Backend.UserInDate);
    }

    public void SetRankingBoard()
    {
        // The backend is initialized, and a guest login is made when no user is logged in, before
        // the ranking is requested.
        BackEnd.Backend.Initialize();

        if (!IsLoggedIn())
        {
            BackEnd.Backend.BMember.GuestLogin();
        }

        Dictionary<string, string> rankDictionary = BackendRank.Instance.RankGet();

        int i = 0;
        // Keys and Values enumerate in matching order, so each score lands beside its name. For
        // example, 3 entries and 5 labels fill labels 0–2, blank nicknames 3–4 and set those
        // scores to "0".
        foreach (var key in rankDictionary.Keys)
        {
            nickNames[i].text = key;
            i++;
        }

        for (; i < nickNames.Count; i++)
        {
            nickNames[i].text = "";
        }

        i = 0;
        foreach (var value in rankDictionary.Values)
        {
            scores[i].text = value;
            i++;
        }

        for (; i < scores.Count; i++)
        {
            scores[i].text = "0";
        }

        // Shows the saved trust, or 50 when no save exists.
        currentScore.text = SaveManager.GetSavedTrust().ToString();
    }
}

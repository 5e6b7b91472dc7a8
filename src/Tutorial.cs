/*
 * Walks the player through tutorial stages, showing only the text whose index matches the current
 * stage; other code calls ClickedSwitchButton, MovedPlanet and GameWon, which advance only when
 * the stage expects that event, while Update checks the tube-color stage itself. Winning the last
 * stage saves a PlayerPrefs flag that hides the tutorial on later runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Tutorial : MonoBehaviour
{
    public static Tutorial Instance { get; private set; }

    [SerializeField] private GameObject tutorialParent;

    [SerializeField] private GameObject[] tutorialTexts;

    /// <summary>
    /// Values are used as indices into tutorialTexts, so the array must follow this order.
    /// </summary>
    private enum TutorialStage
    {
        Lasers,
        StartPlanning,
        Planets,

        TubeColors,
        FinallyShips,

        Finished
    }

    private TutorialStage stage;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        if (PlayerPrefs.GetInt("tutorialDone", 0) == 1)
        {
            tutorialParent.SetActive(false);
            return;
        }

        Debug.Log((int)stage);
        EnableOnlyText((int)stage);
    }

    public void ClickedSwitchButton()
    {
        if (stage == TutorialStage.Lasers || stage == TutorialStage.StartPlanning)
        {
            NextStage();
        }
    }

    public void MovedPlanet()
    {
        if (stage == TutorialStage.Planets)
        {
            NextStage();
        }
    }

    public void GameWon()
    {
        if (stage == TutorialStage.FinallyShips)
        {
            NextStage();
            PlayerPrefs.SetInt("tutorialDone", 1);
        }
    }

    void Update()
    {
        if (stage == TutorialStage.TubeColors)
        {
            bool done = true;
            // Advances only when every PathPredictor in the scene points at its shot target; with
            // none present, it advances at once.
            foreach (var predictor in FindObjectsOfType<PathPredictor>()) 
            {
                if (!predictor.pointingAtMyShotTarget)
                {
                    done = false;
                    break;
                }
            }

            if (done)
            {
                NextStage();
            }
        }
    }

    private void NextStage()
    {
        stage++;

        EnableOnlyText((int)stage);
    }

    private void EnableOnlyText(int i)
    {
        // An index with no entry in tutorialTexts hides every text.
        for (int j = 0; j < tutorialTexts.Length; j++)
        {
            if (j == i)
            {
                tutorialTexts[j].SetActive(true);
            }
            else
            {
                tutorialTexts[j].SetActive(false);
            }
        }
    }
}

/*
 * Runs the main menu. Each Show method opens its dialog only when no popup is open, disables the
 * main buttons and remembers the focused control. Escape, or HidePopups, closes every popup,
 * re-enables the buttons and restores that focus. Escape with nothing open shows the quit dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class MainMenuController:MonoBehaviour
{
	public string GameplaySceneName;
	public GameObject QuitDialog,SkinChooserDialog,SettingsDialog,SignOutDialog;
	public GameObject[] Popups,MainButtons;

	private GameObject lastSelection = null;

	public void StartGameplay()
	{
		SceneManager.LoadScene(GameplaySceneName);
	}

	public void QuitGame()
	{
		Application.Quit();
	}

	void Start()
	{
	}

	private bool HavePopups()
	{
		for(int i=0;i<Popups.Length;i++)
		{
			// A popup counts as open only when it is active itself and all its parents are active,
			// so a popup under a hidden parent does not block new dialogs.
			if(Popups[i].activeSelf && Popups[i].activeInHierarchy)
				return true;
		}
		return false;
	}

	private void SetMainButtonsActive(bool enable)
	{
		for(int i=0;i<MainButtons.Length;i++)
		{
			Button b = MainButtons[i].GetComponent<Button>();
			if(b)
				b.interactable = enable;
		}
	}

	private void SaveLastSelection()
	{
		// Only a non-null selection is saved, so opening a dialog with nothing focused keeps the
		// control remembered earlier.
		if(EventSystem.current.currentSelectedGameObject)
			lastSelection = EventSystem.current.currentSelectedGameObject;
	}

	private void RestoreLastSelection()
	{
		if(lastSelection)
		{
			// Focus is restored only if the remembered object still has a Button component.
			Button btn = lastSelection.GetComponent<Button>();
			if(btn)
				btn.Select();
		}
	}

	private void Update()
	{
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			if(HavePopups())
				HidePopups();
			else
				ShowQuitDialog();
		}
	}

	public void ShowSettings()
	{
		if(!HavePopups())
		{
			SaveLastSelection();
			SettingsDialog.SetActive(true);
			SetMainButtonsActive(false);
		}
	}

	public void ShowSkinChooser()
	{
		if(!HavePopups())
		{
			SaveLastSelection();
			SkinChooserDialog.SetActive(true);
			SetMainButtonsActive(false);
		}
	}

	public void ShowSignOutDialog()
	{
		if(!HavePopups())
		{
			SaveLastSelection();
			SignOutDialog.SetActive(true);
			SetMainButtonsActive(false);
		}
	}

	public void ShowQuitDialog()
	{
		if(!HavePopups())
		{
			SaveLastSelection();
			QuitDialog.SetActive(true);
			SetMainButtonsActive(false);
		}
	}

	public void HidePopups()
	{
		for(int i=0;i<Popups.Length;i++)
		{
			Popups[i].SetActive(false);
		}
		SetMainButtonsActive(true);
		RestoreLastSelection();
	}
}

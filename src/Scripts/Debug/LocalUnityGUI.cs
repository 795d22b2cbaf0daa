using UnityEngine;

/// <summary>
/// a paged debug window drawn with Unity's GUI from OnGUI:
/// a header (page back/next, page number, exit) and the current page, drawn by OnCreatePage.
/// </summary>
public class LocalUnityGUI {

	public System.Action OnExitButton = () => { };
	public System.Action<int> OnCreatePage = (int page) => { };

	private int currentPage;

	private Rect prevButton;
	private Rect pageLabel;
	private Rect nextButton;
	private Rect exitButton;

	private const float HeaderHeight = 40f;
	private const float ButtonWidth = 80f;

	public void InitLayout() {
		float w = Screen.width;
		prevButton = new Rect(0f, 0f, ButtonWidth, HeaderHeight);
		pageLabel = new Rect(ButtonWidth, 0f, ButtonWidth, HeaderHeight);
		nextButton = new Rect(ButtonWidth * 2, 0f, ButtonWidth, HeaderHeight);
		exitButton = new Rect(Mathf.Max(ButtonWidth * 3, w - ButtonWidth), 0f, ButtonWidth, HeaderHeight);
	}

	public void CreateHeader() {
		if (GUI.Button(prevButton, "<") && currentPage > 0) {
			currentPage--;
		}
		GUI.Label(pageLabel, string.Format("page {0}", currentPage + 1));
		if (GUI.Button(nextButton, ">")) {
			currentPage++;
		}
		if (GUI.Button(exitButton, "Exit")) {
			currentPage = 0;
			OnExitButton();
		}
	}

	public void CreateCurrentPage() {
		OnCreatePage(currentPage);
	}
}

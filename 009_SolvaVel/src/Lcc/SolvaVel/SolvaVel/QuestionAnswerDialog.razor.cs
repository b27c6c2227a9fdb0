/*
 * Shows the questions of one group one at a time in a dialog, where the user picks a single answer
 * card, writes an explanation and can add or remove a local image. LoadQuestion fills the shared
 * state (current question, its index, the selected answer, the next unanswered question and the
 * image flag), first on initialization and again on each Answer & Next step. Picking a card only
 * changes the selection. Both submit paths run ApplyAnswer and then ApplyGateAnswer, which handles
 * an answer coded "exit" by clearing and excluding the later questions in the group, or by
 * excluding the whole group when it is the first question. Submit closes with Ok(true), while
 * SubmitAndNext loads the next unanswered question, searching forward and wrapping around.
 */
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Mud = MudBlazor;
using MudBlazor;

namespace LcComponents;

public partial class QuestionAnswerDialog : ComponentBase
{
	private const string ImageIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 19V5c0-1.1-.9-2-2-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zM8.5 13.5l2.5 3.01L14.5 12l4.5 6H5l3.5-4.5z\"/>";
	private const string HideImageIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M21,5c0-1.1-0.9-2-2-2H5.83L21,18.17V5z\"/><path d=\"M2.81,2.81L1.39,4.22L3,5.83V19c0,1.1,0.9,2,2,2h13.17l1.61,1.61l1.41-1.41L2.81,2.81z M6,17l3-4l2.25,3l0.82-1.1l2.1,2.1 H6z\"/></g></g>";

	/// <summary>
	/// Starts as the Question parameter and is replaced on each Answer &amp; Next step. Comment
	/// edits are written straight into this object as the user types, so cancelling the dialog does
	/// not undo them.
	/// </summary>
	private LcQuestion currentQuestion = null!;
	/// <summary>
	/// Reference to the highlighted answer card; it reaches the model's Amount values only when
	/// ApplyAnswer runs.
	/// </summary>
	private LcAnswer? selectedAnswer;
	/// <summary>
	/// Zero-based position of currentQuestion in GroupQuestions, or -1 if the list does not contain
	/// it.
	/// </summary>
	private int currentIndex;
	/// <summary>
	/// Null when no other question in the group is unanswered, which hides the Answer &amp; Next
	/// button.
	/// </summary>
	private LcQuestion? nextUnanswered;
	/// <summary>
	/// Assigned by the reference capture in the render tree, and used by OnImageToggled to choose
	/// or delete the image.
	/// </summary>
	private NodeIllustration illustration = null!;
	private bool hasImage;

	[CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
	[Parameter] public LcQuestion Question { get; set; } = null!;
	[Parameter] public List<LcQuestion> GroupQuestions { get; set; } = null!;
	[Inject] private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = null!;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudDialog>(0);
		builder.AddComponentParameter(1, "DefaultFocus", (DefaultFocus?)DefaultFocus.FirstChild);
		builder.AddAttribute(2, "DialogContent", (RenderFragment)((builder) => {
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "style", "display:flex; justify-content:space-between; align-items:center; margin-bottom:4px;");
			builder.OpenComponent<MudText>(5);
			builder.AddComponentParameter(6, "Typo", Typo.caption);
			builder.AddComponentParameter(7, "Color", Color.Primary);
			builder.AddAttribute(8, "ChildContent", (RenderFragment)((builder) => {
				builder.AddContent(9, (string)localizer["Question"]);
				builder.AddContent(10, " ");
				// currentIndex is zero-based, so the first question shows as "1 / N".
				builder.AddContent(11, currentIndex + 1);
				builder.AddContent(12, " / ");
				builder.AddContent(13, GroupQuestions.Count);
			}
			));
			builder.CloseComponent();
			builder.OpenComponent<MudText>(15);
			builder.AddComponentParameter(16, "Typo", Typo.caption);
			builder.AddComponentParameter(17, "Color", Color.Secondary);
			builder.AddAttribute(18, "ChildContent", (RenderFragment)((builder) => {
				// Counts every answered question in the group, including those answered before the
				// dialog was opened.
				builder.AddContent(19, GroupQuestions.Count(q => q.IsAnswered));
				builder.AddContent(20, " / ");
				builder.AddContent(21, GroupQuestions.Count);
				builder.AddContent(22, " ");
				builder.AddContent(23, (string)localizer["Answered"]);
			}
			));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(25, "div");
			builder.AddAttribute(26, "style", "display:flex; justify-content:space-between; align-items:flex-start;");
			builder.OpenComponent<MudText>(27);
			builder.AddComponentParameter(28, "Typo", Typo.h5);
			builder.AddComponentParameter(29, "Style", "flex:1;");
			builder.AddAttribute(30, "ChildContent", (RenderFragment)((builder) => {
				builder.AddContent(31, currentQuestion.Label);
			}
			));
			builder.CloseComponent();
			builder.OpenComponent<MudToggleIconButton>(33);
			builder.AddComponentParameter(34, "Toggled", hasImage);
			builder.AddComponentParameter(35, "ToggledChanged", EventCallback.Factory.Create<bool>(this, OnImageToggled));
			builder.AddComponentParameter(36, "Icon", ImageIcon);
			builder.AddComponentParameter(37, "Title", "Tilføj billede");
			builder.AddComponentParameter(38, "ToggledIcon", HideImageIcon);
			builder.AddComponentParameter(39, "ToggledTitle", "Fjern billede");
			builder.AddComponentParameter(40, "Size", Size.Small);
			builder.CloseComponent();
			builder.CloseElement();

			if (currentQuestion.Information != null)
			{
				builder.OpenComponent<MudText>(41);
				builder.AddComponentParameter(42, "Typo", Typo.subtitle2);
				builder.AddComponentParameter(43, "Style", "font-style:italic; color: var(--mud-palette-text-secondary);");
				builder.AddAttribute(44, "ChildContent", (RenderFragment)((builder) => {
					// The cast makes Blazor insert the HTML as markup instead of escaped text.
					builder.AddContent(45, (MarkupString)currentQuestion.Information.HtmlString);
				}
				));
				builder.CloseComponent();
			}

			builder.OpenElement(46, "div");
			builder.AddAttribute(47, "style", "margin-top: 20px;");
			var answers = LcQuestions.DisplayOrder(currentQuestion);
			builder.OpenElement(48, "div");
			builder.AddAttribute(49, "class", "lcc-answer-cards");
			foreach (var answer in answers)
			{
				// Reference comparison decides which card carries the lcc-selected class.
				var isSelected = selectedAnswer == answer;
				builder.OpenElement(50, "div");
				builder.AddAttribute(51, "class", "lcc-answer-card" + (isSelected ? " lcc-selected" : ""));
				builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAnswer(answer)));
				builder.OpenComponent<MudText>(53);
				builder.AddComponentParameter(54, "Typo", Typo.body2);
				builder.AddAttribute(55, "ChildContent", (RenderFragment)((builder) => {
					builder.AddContent(56, answer.Label);
				}
				));
				builder.CloseComponent();
				builder.OpenComponent<ScoreMeter>(58);
				builder.AddComponentParameter(59, "Score", LcQuestions.ScoreOf(currentQuestion, answer));
				builder.CloseComponent();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			// A null Mandatory counts as not mandatory. When it is mandatory, the label gets an
			// asterisk and IsSubmitDisabled keeps both answer buttons off until the comment has
			// non-whitespace text.
			var mandatory = currentQuestion.Mandatory.GetValueOrDefault();
			builder.OpenComponent<MudTextField<string>>(61);
			builder.AddComponentParameter(62, "Label", mandatory ? $"{localizer["Uddybende forklaring"]} *" : (string)localizer["Uddybende forklaring"]);
			builder.AddComponentParameter(63, "Lines", 7);
			builder.AddComponentParameter(64, "Variant", Variant.Outlined);
			builder.AddComponentParameter(65, "Required", mandatory);
			builder.AddComponentParameter(66, "Class", "mt-4");
			builder.AddComponentParameter(67, "Value", currentQuestion.Comment);
			builder.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => currentQuestion.Comment = value));
			builder.CloseComponent();

			builder.OpenComponent<NodeIllustration>(70);
			builder.AddComponentParameter(71, "Node", (LcNode)currentQuestion);
			// Keying on the question makes Blazor build a new NodeIllustration when SubmitAndNext
			// switches questions, and the capture then points illustration at that new instance.
			builder.SetKey(currentQuestion);
			builder.AddComponentReferenceCapture(72, value => illustration = (NodeIllustration)value);
			builder.CloseComponent();
		}
		));
		builder.AddAttribute(73, "DialogActions", (RenderFragment)((builder) => {
			builder.OpenComponent<MudButton>(74);
			builder.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
			builder.AddAttribute(76, "ChildContent", (RenderFragment)((builder) => {
				builder.AddContent(77, "Afbryd");
			}
			));
			builder.CloseComponent();
			builder.OpenComponent<MudButton>(79);
			builder.AddComponentParameter(80, "Color", Color.Primary);
			builder.AddComponentParameter(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
			builder.AddComponentParameter(82, "Disabled", IsSubmitDisabled);
			builder.AddAttribute(83, "ChildContent", (RenderFragment)((builder) => {
				builder.AddContent(84, (string)localizer["Besvar"]);
			}
			));
			builder.CloseComponent();
			// Answer & Next is hidden when there is no other unanswered question, or when the exit
			// answer is selected, because exit ends the rest of the group.
			if (nextUnanswered != null && selectedAnswer?.Code != "exit")
			{
				builder.OpenComponent<MudButton>(85);
				builder.AddComponentParameter(86, "Color", Color.Secondary);
				builder.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAndNext));
				builder.AddComponentParameter(88, "Disabled", IsSubmitDisabled);
				builder.AddAttribute(89, "ChildContent", (RenderFragment)((builder) => {
					builder.AddContent(90, (string)localizer["Besvar & Næste"]);
				}
				));
				builder.CloseComponent();
			}
		}
		));
		builder.CloseComponent();
	}

	protected override async Task OnInitializedAsync()
	{
		// Must run before UpdateTitle, which reads currentQuestion and currentIndex.
		LoadQuestion(Question);
		await UpdateTitle();
	}

	private void LoadQuestion(LcQuestion q)
	{
		currentQuestion = q;
		currentIndex = GroupQuestions.IndexOf(q);
		// Preselects the first answer that already has an Amount, so a question answered earlier
		// opens with its choice shown. Otherwise nothing is selected and submitting stays
		// disabled.
		selectedAnswer = q.Children.OfType<LcAnswer>().FirstOrDefault(a => a.Amount.HasValue);
		nextUnanswered = FindNextUnanswered();
		hasImage = q.HasLocalImage;
	}

	/// <summary>
	/// The toggled value is shown only while the image call is awaited. Afterwards hasImage is read
	/// back from HasLocalImage, so the button matches whatever the illustration actually did, and
	/// InvokeAsync re-renders after the awaits.
	/// </summary>
	private async void OnImageToggled(bool toggled)
	{
		hasImage = toggled;
		// The branch is chosen by the current image state, not by the toggled argument.
		if (currentQuestion.HasLocalImage)
			await illustration.DeleteImage();
		else
			await illustration.ChooseImage();
		hasImage = currentQuestion.HasLocalImage;
		await InvokeAsync(StateHasChanged);
	}

	private void SelectAnswer(LcAnswer answer)
	{
		selectedAnswer = answer;
	}

	/// <summary>
	/// Walks forward from the current question and wraps around, skipping the current question
	/// itself. Example: with 4 questions and currentIndex 2, it checks indices 3, 0 and 1 in that
	/// order.
	/// </summary>
	private LcQuestion? FindNextUnanswered()
	{
		var count = GroupQuestions.Count;
		for (int i = 1; i < count; i++)
		{
			var candidate = GroupQuestions[(currentIndex + i) % count];
			if (!candidate.IsAnswered)
				return candidate;
		}
		return null;
	}

	private async Task UpdateTitle()
	{
		// Example: index 0 in a group of 5 gives the title "Parent  (1 af 5)", and a missing
		// parent gives an empty label.
		var parentLabel = currentQuestion.Parent?.Label ?? "";
		var pageInfo = $"{currentIndex + 1} af {GroupQuestions.Count}";
		await MudDialog.SetTitleAsync($"{parentLabel}  ({pageInfo})");
	}

	private void ApplyAnswer()
	{
		// The chosen answer gets Amount 1 and every other answer is cleared to null, so the model
		// holds one choice per question.
		foreach (var answer in currentQuestion.Children.OfType<LcAnswer>())
		{
			answer.Amount = answer == selectedAnswer ? 1 : null;
		}
	}

	private bool IsSubmitDisabled
	{
		get
		{
			// With no answer chosen both submit buttons are disabled, and a mandatory question
			// also needs a non-blank comment.
			if (selectedAnswer == null) return true;
			return currentQuestion.Mandatory == true && string.IsNullOrWhiteSpace(currentQuestion.Comment);
		}
	}

	private void Submit()
	{
		// Hvis man svarer "Nej" på kvalificeringsspørgsmålet under Eksisterende levering og immissioner,
		// skal dette svares som om der ikke er andre spørgsmål under afkrydsningsgruppen.
		ApplyAnswer();
		ApplyGateAnswer();
		// Ok(true) tells the opener that answers were written, unlike Cancel.
		MudDialog.Close(DialogResult.Ok(true));
	}

	/// <summary>
	///   Hvis man svarer "Nej" på kvalificeringsspørgsmålet under Eksisterende levering og immissioner,
	///   skal dette svares som om der ikke er andre spørgsmål under afkrydsningsgruppen.
	///   OBS: Implementeres generisk, så det kan gøres for alle afkrydsningsgrupper.
	///   Hvis man svarer "Ja" til det første spørgsmål i gruppen, skal man selvfølgelig kunne svare på de andre.
	/// </summary>
	private void ApplyGateAnswer()
	{
		// Gate handling only applies to a question whose parent is an LcQuestions group and which
		// offers an answer coded "exit".
		if (currentQuestion.Parent is not LcQuestions parentGroup) return;
		if (!currentQuestion.Children.OfType<LcAnswer>().Any(a => a.Code == "exit")) return;

		var siblings = parentGroup.Children.OfType<LcQuestion>().ToList();
		var index = siblings.IndexOf(currentQuestion);
		var isNo = selectedAnswer?.Code == "exit";
		// An index of -1, meaning the question is not found among its siblings, is also treated as
		// the first question.
		var isFirst = index <= 0;

		// Håndter efterfølgende spørgsmål
		foreach (var sibling in siblings.Skip(index + 1))
		{
			if (isNo)
			{
				// Fjern afkrydsninger
				foreach (var ans in sibling.Children.OfType<LcAnswer>())
					ans.Amount = null;
			}

			// When the gate is the first question, the later siblings are never excluded one by
			// one; the whole group is excluded below instead.
			sibling.Exclude = isNo && !isFirst;
		}

		// Gruppen markeres som exluded ved nej til første spørgsmål i gruppen
		if (!isFirst) return;

		// Exit on the first question excludes the group and copies the question's comment onto the
		// group. Any other answer lifts the exclusion and clears the group comment.
		parentGroup.Exclude = isNo;
		parentGroup.Comment = isNo ? currentQuestion.Comment : null;
	}

	private async Task SubmitAndNext()
	{
		// gem svar på detalje og eventuel gate-logik
		ApplyAnswer();
		ApplyGateAnswer();

		// The button that calls this is only rendered when nextUnanswered is set. LoadQuestion
		// then recomputes the selection and the next unanswered question from the updated answers.
		LoadQuestion(nextUnanswered!);
		await UpdateTitle();
	}

	/// <summary>
	/// Leaves the Amount values untouched, because ApplyAnswer is never run on this path.
	/// </summary>
	private void Cancel() => MudDialog.Cancel();
}

/*
 * Runs a sensorial-profile exercise for one product. The user picks a SelectedProfile and sends
 * it, and each successful send adds it to SentProfiles. SentCorrectNumber counts how many sent
 * profiles have an id found in CorrectProfiles. CanSendAnalysis turns true after the first
 * successful send, and a separate flow sends a numeric rating after a confirmation dialog. Both
 * sends go through AppManager.CurrentCytaNiaAdapter with the element's ProductId, with IsLoading
 * set around the awaited call.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using AppTurismo.Managers;
using AppTurismo.Model.Elements;
using AppTurismo.Model.SensorialProfile;
using AppTurismo.Resources;
using AppTurismo.Services;

namespace AppTurismo.ViewModels
{
    public class SensorialProfileElementPageViewModel : BaseElementPageViewModel
    {
        SensorialProfileLevel _rootLevel;
        SensorialProfileLevel _selectedProfile;
        ObservableCollection<SensorialProfileLevel> _sentProfiles;
        ObservableCollection<SensorialProfileLevel> _correctProfiles;
        bool _sentProfilesShowing;
        bool _resultsShowing;
        bool _correctProfilesShowing;
        int _sentCorrectNumber;
        int _rating;
        bool _ratingSent;

        public DelegateCommand SendAnalysisCommand { get; set; }
        public DelegateCommand SendProfileCommand { get; set; }
        public DelegateCommand ToggleShowSentProfilesCommand { get; set; }
        public DelegateCommand SendRatingCommand { get; set; }
        public DelegateCommand ToggleShowCorrectProfilesCommand { get; set; }

        public SensorialProfileLevel RootLevel
        {
            get { return _rootLevel; }
            set { SetProperty(ref _rootLevel, value); }
        }

        public SensorialProfileLevel SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                SetProperty(ref _selectedProfile, value);
                // CanSendProfile is computed, so its change notice is raised by hand whenever the
                // selection changes.
                RaisePropertyChanged("CanSendProfile");
            }
        }

        public ObservableCollection<SensorialProfileLevel> SentProfiles
        {
            get { return _sentProfiles; }
            set { SetProperty(ref _sentProfiles, value); }
        }

        public ObservableCollection<SensorialProfileLevel> CorrectProfiles
        {
            get { return _correctProfiles; }
            set { SetProperty(ref _correctProfiles, value); }
        }

        public bool SentProfilesShowing
        {
            get { return _sentProfilesShowing; }
            set { SetProperty(ref _sentProfilesShowing, value); }
        }

        public bool ResultsShowing
        {
            get { return _resultsShowing; }
            set { SetProperty(ref _resultsShowing, value); }
        }

        public bool CorrectProfilesShowing
        {
            get { return _correctProfilesShowing; }
            set { SetProperty(ref _correctProfilesShowing, value); }
        }

        public int SentCorrectNumber
        {
            get { return _sentCorrectNumber; }
            set { SetProperty(ref _sentCorrectNumber, value); }
        }

        public int Rating
        {
            get { return _rating; }
            set { SetProperty(ref _rating, value); }
        }

        public bool RatingSent
        {
            get { return _ratingSent; }
            set { SetProperty(ref _ratingSent, value); }
        }

        /// <summary>
        /// SentProfiles is created in the constructor, so it is never null here. A profile already
        /// in it cannot be sent again.
        /// </summary>
        public bool CanSendProfile => SelectedProfile != null && !SentProfiles.Contains(SelectedProfile);
        /// <summary>
        /// Raised by hand after each send attempt, because adding to SentProfiles does not notify
        /// this property.
        /// </summary>
        public bool CanSendAnalysis => SentProfiles.Count > 0;

        public SensorialProfileElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator) : base(navigationService, dialogService, eventAggregator)
        {
            SentProfiles = new ObservableCollection<SensorialProfileLevel>();
            SendProfileCommand = new DelegateCommand(SendProfileAction);
            ToggleShowSentProfilesCommand = new DelegateCommand(() => { SentProfilesShowing = !SentProfilesShowing; });
            // Sets ResultsShowing without checking CanSendAnalysis; the command has no can-execute
            // predicate.
            SendAnalysisCommand = new DelegateCommand(() => { ResultsShowing = true; });
            ToggleShowCorrectProfilesCommand = new DelegateCommand(() => { CorrectProfilesShowing = !CorrectProfilesShowing; });
            SendRatingCommand = new DelegateCommand(SendRatingAction);
        }

        async void SendRatingAction()
        {
            // A rating of zero or below is ignored. Zero is also the value restored after a cancel
            // or a failed send.
            if (Rating <= 0)
                return;

            if (await _dialogService.DisplayAlertAsync(Localization.ProfiliRatingPopupTitle, Localization.ProfiliRatingPopupMessage, Localization.ProfiliRatingPopupAccept, Localization.ProfiliRatingPopupCancel))
            {
                IsLoading = true;

                // ProductId is null when the element is not a SensorialProfileElement, and that
                // null is passed to the adapter as is. On success RatingSent is set. On failure an
                // error is shown and Rating is reset to 0.
                if ((await AppManager.CurrentCytaNiaAdapter.SendRating((MyBaseElement as SensorialProfileElement)?.ProductId, Rating)).Status == CytaNiaResult.ResultStatus.Success)
                    RatingSent = true;
                else
                {
                    await _dialogService.DisplayAlertAsync(Localization.ProfiliErrorPopupTitle, Localization.ProfiliErrorPopupMessage, Localization.ProfiliErrorPopupClose);
                    Rating = 0;
                }
                IsLoading = false;
            }
            else
                Rating = 0;
        }

        async void SendProfileAction()
        {
            // The command has no can-execute predicate, so this guard is what blocks a missing or
            // repeated selection.
            if (!CanSendProfile)
                return;
            IsLoading = true;
            if ((await AppManager.CurrentCytaNiaAdapter.SendSensorialProfile((MyBaseElement as SensorialProfileElement)?.ProductId, SelectedProfile.id)).Status == CytaNiaResult.ResultStatus.Success)
            {
                await _dialogService.DisplayAlertAsync(Localization.ProfiliSentPopupTitle, Localization.ProfiliSentPopupMessage, Localization.ProfiliSentPopupClose);
                // The profile is added only after the success dialog is dismissed.
                SentProfiles.Add(SelectedProfile);
            }
            else
                await _dialogService.DisplayAlertAsync(Localization.ProfiliErrorPopupTitle, Localization.ProfiliErrorPopupMessage, Localization.ProfiliErrorPopupClose);
            // These notices and the recount run whether the send succeeded or failed.
            RaisePropertyChanged("CanSendAnalysis");
            RaisePropertyChanged("CanSendProfile");
            UpdateSentCorrectNumber();
            IsLoading = false;
        }

        void UpdateSentCorrectNumber()
        {
            // Counts sent profiles by matching id. For example, sent ids {3, 7} and correct ids
            // {7, 9} give 1.
            SentCorrectNumber = SentProfiles.Where(sp => CorrectProfiles.Any(cp => cp.id == sp.id)).Count();
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            SensorialProfileElement sensorialProfileElement = element as SensorialProfileElement;
            if (sensorialProfileElement == null)
                return;

            RootLevel = sensorialProfileElement.RootSensorialProfileLevel;
            // Only RootLevel and CorrectProfiles are replaced. SentProfiles, Rating and the
            // showing flags keep their current values across elements.
            CorrectProfiles = sensorialProfileElement.CorrectProfiles;
        }
    }
}

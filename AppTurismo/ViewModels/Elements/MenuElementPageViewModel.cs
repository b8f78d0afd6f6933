/*
 * Adds a VR shortcut on top of the home-element page. When the element set is a MenuElement, HasVR
 * records whether it carries a VR element id. OpenVRCommand navigates to that id and is enabled
 * only while HasVR is true. The header carousel height is scaled once, in the constructor, from a
 * 320 base value.
 */
using System;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using AppTurismo.Managers;
using AppTurismo.Model.Elements;
using AppTurismo.Utility;

namespace AppTurismo.ViewModels
{
    public class MenuElementPageViewModel : OldHomeElementPageViewModel
    {
        bool _hasVR = false;
        double _headerCarouselHeight = 320;

        public DelegateCommand OpenVRCommand { get; set; }

        public MenuElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator) : base(navigationService, dialogService, eventAggregator)
        {
            // The field's initial 320 serves only as input here: it goes to
            // ScreenSize.GetProportionalHeight together with 1024 and 768, and the scaled result
            // replaces it.
            HeaderCarouselHeight = ScreenSize.GetProportionalHeight(1024, 768, _headerCarouselHeight);
            // The can-execute delegate reads HasVR, so the command stays disabled until
            // SetElement(MenuElement) sets HasVR and raises RaiseCanExecuteChanged.
            OpenVRCommand = new DelegateCommand(async () => { 
                await AppManager.Instance.NavigateToPage(navigationService, ((MenuElement)MyBaseElement).VRElementId, "", false, true);
            }, () => { return HasVR; });
            
        }

        public bool HasVR
        {
            get { return _hasVR; }
            set { SetProperty(ref _hasVR, value); }
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            // For any element that is not a MenuElement, the cast yields null, so the private
            // overload returns early and HasVR keeps its previous value.
            SetElement(element as MenuElement);
        }

        public double HeaderCarouselHeight
        {
            get { return _headerCarouselHeight; }
            set { SetProperty(ref _headerCarouselHeight, value); }
        }

        void SetElement(MenuElement element)
        {
            if (element == null)
                return;
            HasVR = element.VRElementId != null;
            // DelegateCommand does not watch HasVR, so bound controls re-query the predicate only
            // after this call.
            OpenVRCommand.RaiseCanExecuteChanged();
        }
    }
}

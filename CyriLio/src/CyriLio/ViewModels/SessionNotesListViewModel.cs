/*
 * Builds the session-notes checklist for one appointment and decides whether the user may move on
 * to completing it. Init loads the event's billing service codes. For each code it creates one
 * group, and each group holds one item per note template, with its required flag and whether a
 * saved response already exists. While the view is showing, two MessagingCenter subscriptions open
 * the note editor for a selected item and mark an item complete when a note is saved. Both paths,
 * and the continue command, recompute AllRequiredNotesCompleted through
 * CheckSessionNotesForRequiredData.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyriLio.Interfaces;
using CyriLio.Resources;
using CyriLio.ViewModels.Items.SessionNotes;
using ElteFen.Core.Models;
using Xamarin.Forms;
using ElteFen.Core.Models.SessionNote;

namespace CyriLio.ViewModels
{
    public class SessionNotesListViewModel : ViewModelBase
    {
        private readonly IAppointmentManager _AppointmentManager;
        private readonly IDialogHelper _DialogHelper;
        /// <summary>
        /// Set only by Init when it receives an EventModel. It is later passed to the completion
        /// page and to the note editor.
        /// </summary>
        private EventModel _EventModel;

        public ObservableCollection<SessionNotesGroupItemViewModel> SessionNoteGroupedItems
        {
            get => _SessionNoteGroupedItems;
            set
            {
                if (Equals(SessionNoteGroupedItems, value)) {
                    return;
                }

                _SessionNoteGroupedItems = value;
                RaisePropertyChanged();
            }
        }

        private bool _HasRequiredNotes;
        public bool HasRequiredNotes
        {
            get => _HasRequiredNotes;
            set
            {
                if (_HasRequiredNotes == value) {
                    return;
                }

                _HasRequiredNotes = value;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts true, so an empty list, or one with no required notes, lets the continue command
        /// go straight through without a prompt.
        /// </summary>
        private bool _AllRequiredNotesCompleted = true;
        public bool AllRequiredNotesCompleted
        {
            get => _AllRequiredNotesCompleted;
            set
            {
                if (_AllRequiredNotesCompleted == value) {
                    return;
                }

                _AllRequiredNotesCompleted = value;

                RaisePropertyChanged();
            }
        }

        ICommand _ContinueToAppointmentCompleteCommand;

        /// <summary>
        /// Templates from every service code are collected here so a selected item can be matched
        /// back to its template by TemplateId. If two codes share an id, the first match wins.
        /// </summary>
        private List<SessionNoteTemplate> _SessionNoteTemplates = new List<SessionNoteTemplate>();
        private ObservableCollection<SessionNotesGroupItemViewModel> _SessionNoteGroupedItems = new ObservableCollection<SessionNotesGroupItemViewModel>();

        public SessionNotesListViewModel(IAppointmentManager appointmentManager, IDialogHelper dialogHelper) : base(false, true)
        {
            _AppointmentManager = appointmentManager;
            _DialogHelper = dialogHelper;
        }

        public void CheckSessionNotesForRequiredData()
        {
            // For example, group A has one required, complete item and group B has one required,
            // incomplete item. Any is true here, and All fails on group B, so the result is false.
            var hasAnyRequiredNotes = SessionNoteGroupedItems.Any(i => i.SessionNotesItems.Any(ii => ii.IsRequired));

            // Where(...).All is true for a group with no required items, so such groups never
            // block completion.
            AllRequiredNotesCompleted = hasAnyRequiredNotes == false ||
                                        SessionNoteGroupedItems.All(i =>
                                            i.SessionNotesItems.Where(ii => ii.IsRequired).All(iii => iii.RequiredInfoComplete));
        }

        private bool SessionNoteTemplateIsRequired(ICollection<ServiceCodeSessionNoteTemplates> serviceCodeSessionNoteTemplates, string sessionNoteTemplateId)
        {
            // A template that has no entry for this service code is treated as not required.
            return serviceCodeSessionNoteTemplates.FirstOrDefault(x => x.TemplateId == sessionNoteTemplateId)?.IsRequired ?? false;
        }

        /// <summary>
        /// The command is built on first access and cached, so the same instance is returned to
        /// every binding.
        /// </summary>
        public ICommand ContinueToAppointmentCompleteCommand => _ContinueToAppointmentCompleteCommand ?? (_ContinueToAppointmentCompleteCommand = new Command(async () =>
        {
            // Recomputed here so the decision reflects the latest completeness flags rather than a
            // stale value.
            CheckSessionNotesForRequiredData();

            if (AllRequiredNotesCompleted)
            {
                await CoreMethods.PushPageModel<AppointmentCompleteViewModel>(_EventModel);
            }
            else if (await _DialogHelper.PromptWithResponse(new ConfirmConfig()
            {
                Title = Resource.SessionNotesContinuePromptTitle,
                Message = Resource.SessionNotesContinuePromptBody,
                CancelText = Resource.Cancel,
                OkText = Resource.SessionNotesContinuePromptPositiveButton
            }))
            {
                await CoreMethods.PushPageModel<AppointmentCompleteViewModel>(_EventModel);
            }
        }));

        /// <summary>
        /// Each service code is processed in turn, and within it each template's response is
        /// awaited one at a time. The groups appear in the order the billing details are returned.
        /// </summary>
        public override async void Init(object initData)
        {
            // If initData is not an EventModel, nothing is loaded and the check below leaves
            // AllRequiredNotesCompleted true.
            if (initData is EventModel eventModel)
            {
                _EventModel = eventModel;

                var billingServiceCodes = await _AppointmentManager.GetAppointmentBillingDetailsAsync(eventModel.Id);

                foreach (var billingServiceCode in billingServiceCodes)
                {
                    var relevantTemplates = await _AppointmentManager.GetSessionNoteTemplatesForServiceCodeAsync(billingServiceCode.BillingCodeId);
                    _SessionNoteTemplates.AddRange(relevantTemplates);

                    var serviceCodeSessionNoteTemplates =
                        await _AppointmentManager.GetServiceCodeSessionNoteTemplatesForServiceCodeAsync(billingServiceCode.BillingCodeId);
                    
                    var groupItem = new SessionNotesGroupItemViewModel()
                    {
                        Title = billingServiceCode.BillingCodeDescription,
                        SegmentId = billingServiceCode.Segment
                    };

                    foreach (var sessionNoteTemplate in relevantTemplates)
                    {
                        var noteTemplateIsRequired =
                            SessionNoteTemplateIsRequired(serviceCodeSessionNoteTemplates, sessionNoteTemplate.TemplateId);

                        var sessionNoteItem = new SessionNotesListItemViewModel(sessionNoteTemplate.TemplateId, 
                            sessionNoteTemplate.Name, 
                            sessionNoteTemplate.Description, 
                            noteTemplateIsRequired,
                            billingServiceCode.Segment,
                            false);

                        var sessionNoteResponse = await _AppointmentManager.GetSingleSessionNoteResponseAsync(eventModel.Id, billingServiceCode.Segment, sessionNoteTemplate.TemplateId);

                        // HasRequiredNotes only ever goes from false to true. It stays true once
                        // any required template is found.
                        if (noteTemplateIsRequired && !HasRequiredNotes)
                        {
                            HasRequiredNotes = true;
                        }

                        // Completeness means only that a saved response exists, whether or not the
                        // note is required.
                        sessionNoteItem.RequiredInfoComplete = sessionNoteResponse != null;

                        groupItem.SessionNotesItems.Add(sessionNoteItem);
                    }

                    SessionNoteGroupedItems.Add(groupItem);
                }
            }

            // Run once, after all groups are built, so the flag covers the whole list.
            CheckSessionNotesForRequiredData();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Subscribed on every appearance and removed on disappearance, so these handlers run
            // only while this page is showing.
            MessagingCenter.Instance.Subscribe<SessionNotesListItemViewModel>(this, "SESSION_NOTE_SELECTED", (itemVm) =>
            {
                // The lookup can yield null if no loaded template has that id. The result is
                // passed on unchanged.
                var sessionNoteTemplate = _SessionNoteTemplates.FirstOrDefault(i => i.TemplateId == itemVm.TemplateId);

                // The tuple of template, event and segment becomes the editor's init data, and it
                // is opened in a new navigation stack.
                CoreMethods.PushPageModelWithNewNavigation<SessionNoteViewModel>(Tuple.Create(sessionNoteTemplate, _EventModel, itemVm.SegmentId), true);
            });

            MessagingCenter.Instance.Subscribe<SessionNoteViewModel, SessionNoteResponse>(this, SessionNoteViewModel.SessionNoteSavedMessage, (vm, sessionNote) =>
            {
                // The group is located by segment first, and then the group itself is enumerated
                // to find the item by template id. The null-conditionals cover a missing group or
                // item.
                var sessionNoteItem = SessionNoteGroupedItems?.FirstOrDefault(i => i.SegmentId == sessionNote.SegmentId)?.FirstOrDefault(ii => ii.TemplateId == sessionNote.TemplateId);

                if (sessionNoteItem != null)
                {
                    // A save marks the item complete even when it is not required, matching the
                    // rule used in Init.
                    sessionNoteItem.RequiredInfoComplete = true;
                }

                CheckSessionNotesForRequiredData();
            });
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // The message names and type arguments must match those used in ViewIsAppearing, or
            // the subscriptions would remain.
            MessagingCenter.Instance.Unsubscribe<SessionNotesListItemViewModel>(this, "SESSION_NOTE_SELECTED");
            MessagingCenter.Instance.Unsubscribe<SessionNoteViewModel, SessionNoteResponse>(this, SessionNoteViewModel.SessionNoteSavedMessage);
            
            base.ViewIsDisappearing(sender, e);
        }
    }
}

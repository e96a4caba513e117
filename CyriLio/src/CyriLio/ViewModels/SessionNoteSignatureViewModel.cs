using System.Windows.Input;
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Models;
using CyriLio.ViewModels.Items.SessionNotes;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// One signature of a session note. The client signs under a typed name; a provider is picked
    /// from the provider list. Init data is Tuple&lt;SessionNoteSignatureItemViewModel,
    /// IEnumerable&lt;ProviderInfo&gt;&gt;: the signature row, whose saved name and strokes are shown again,
    /// and the providers. Done writes the name and the pad's strokes back to the row.
    /// </summary>
    public class SessionNoteSignatureViewModel : ViewModelBase
    {
        private SessionNoteSignatureItemViewModel _signatureItem;

        /// <summary>The strokes to put back on the pad when the page appears; the page keeps them current.</summary>
        public IEnumerable<Point> Points { get; set; }

        /// <summary>Reads the pad's live strokes; set by the page.</summary>
        public Func<IEnumerable<Point>> GetSignaturePoints { get; set; }

        private bool _hasSignature;
        public bool HasSignature
        {
            get => _hasSignature;
            set
            {
                if (_hasSignature == value) return;
                _hasSignature = value;
                RaisePropertyChanged();
            }
        }

        private bool _showPicker;
        /// <summary>True for a provider's signature (picked from ProviderList), false for the client's typed name.</summary>
        public bool ShowPicker
        {
            get => _showPicker;
            set
            {
                if (_showPicker == value) return;
                _showPicker = value;
                RaisePropertyChanged();
            }
        }

        private string _namePlaceholder;
        public string NamePlaceholder
        {
            get => _namePlaceholder;
            set
            {
                if (_namePlaceholder == value) return;
                _namePlaceholder = value;
                RaisePropertyChanged();
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                _name = value;
                RaisePropertyChanged();
            }
        }

        private List<ProviderInfo> _providerList = new List<ProviderInfo>();
        public List<ProviderInfo> ProviderList
        {
            get => _providerList;
            set
            {
                if (Equals(_providerList, value)) return;
                _providerList = value;
                RaisePropertyChanged();
            }
        }

        private ProviderInfo _selectedProvider;
        public ProviderInfo SelectedProvider
        {
            get => _selectedProvider;
            set
            {
                if (Equals(_selectedProvider, value)) return;
                _selectedProvider = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsProviderSelected));
            }
        }

        public bool IsProviderSelected => SelectedProvider != null;

        private bool _isRequired;
        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                if (_isRequired == value) return;
                _isRequired = value;
                RaisePropertyChanged();
            }
        }

        public SessionNoteSignatureViewModel() : base(false, true)
        {
        }

        private ICommand _signatureDoneCommand;
        public ICommand SignatureDoneCommand => _signatureDoneCommand ??= new CanExecuteCommand(async () =>
        {
            var points = GetSignaturePoints?.Invoke() ?? Points ?? Enumerable.Empty<Point>();

            if (ShowPicker)
            {
                _signatureItem.Name = SelectedProvider?.FullName;
                _signatureItem.ContactId = SelectedProvider?.ContactId;
            }
            else
            {
                _signatureItem.Name = Name?.Trim();
                _signatureItem.ContactId = null;
            }
            _signatureItem.Points = points.ToList();

            await CoreMethods.PopPageModel();
        });

        /// <summary>
        /// Runs before the page appears, so the picker already shows the saved provider when the
        /// page puts the saved strokes back (a change of provider after that asks first).
        /// </summary>
        public override void Init(object initData)
        {
            var (signatureItem, providers) = (Tuple<SessionNoteSignatureItemViewModel, IEnumerable<ProviderInfo>>)initData;
            _signatureItem = signatureItem;

            IsRequired = signatureItem.IsRequired;
            ShowPicker = signatureItem.SignerType == ContactType.Provider;
            NamePlaceholder = Resource.Name;
            ProviderList = (providers ?? Enumerable.Empty<ProviderInfo>()).ToList();

            if (ShowPicker)
                SelectedProvider = ProviderList.FirstOrDefault(p => p.ContactId == signatureItem.ContactId);
            else
                Name = signatureItem.Name;

            // Null leaves the pad as it is when the page appears.
            Points = signatureItem.Points.Any() ? signatureItem.Points.ToList() : null;
        }
    }
}

namespace AuroraACS.Views
{
    using Aurora;
    using Aurora.View;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// 하나의 ACS 장치
    /// </summary>
    public class UCACSDeviceViewModel : NotifyPropertyChangedBase
    {
        #region PrivateFields

        private IAuroraEnvironment _env;
        private ACSDevice _dev;
        private string _settingId;
        private ACSDeviceSetting _setting;

        private ObservableCollection<BufferInfo> _BufferInfoList;
        private BufferInfo _SelectedBufferInfo;

        private VariableValueCollection _VariableValueList;
        private VariableValue _SelectedVariableValue;

        private string _WriteText;
        private string _HelpImagePath;

        /// <summary>
        /// paramter monitor timer
        /// </summary>
        private readonly DispatcherTimer _monitorTimer;

        #endregion PrivateFields

        #region Public Properties

        /// <summary>
        /// VisibleChanged 실행시 Command
        /// </summary>
        public ICommand CMD_VisibleChanged { get; }

        /// <summary>
        /// Buffer Run
        /// </summary>
        public ICommand CMD_BufferStart { get; }

        /// <summary>
        /// Buffer Stop
        /// </summary>
        public ICommand CMD_BufferStop { get; }

        /// <summary>
        /// ACS Global Parameter value write
        /// </summary>
        public ICommand CMD_VariableValueWrite { get; }

        /// <summary>
        /// BufferInfo Collection 리스트
        /// </summary>
        public ObservableCollection<BufferInfo> BufferInfoList
        {
            get => _BufferInfoList;
            set => this.SetProperty(ref _BufferInfoList, value);
        }

        /// <summary>
        /// 선택된 Buffer 정보
        /// </summary>
        public BufferInfo SelectedBufferInfo
        {
            get => _SelectedBufferInfo;
            set
            {
                // Only a changed selection re-marks the variables.
                if (this.SetProperty(ref _SelectedBufferInfo, value))
                    UpdateSelectedReference();
            }
        }

        /// <summary>
        /// 장치의 Global Parameter
        /// </summary>
        public VariableValueCollection VariableValueList
        {
            get => _VariableValueList;
            set => this.SetProperty(ref _VariableValueList, value);
        }

        /// <summary>
        /// 선택된 Globla Parameter Index
        /// </summary>
        public VariableValue SelectedVariableValue
        {
            get => _SelectedVariableValue;
            set => this.SetProperty(ref _SelectedVariableValue, value);
        }

        /// <summary>
        /// 변수 변경 시 새로 입력할 텍스트
        /// </summary>
        public string WriteText
        {
            get => _WriteText;
            set => this.SetProperty(ref _WriteText, value);
        }

        /// <summary>
        /// Help Image View
        /// </summary>
        public string HelpImagePath
        {
            get => _HelpImagePath;
            set => this.SetProperty(ref _HelpImagePath, value);
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// 하나의 ACS 장치에 대한 UI 및 인터페이스 동작을 정의하는 ViewModel 생성자
        /// </summary>
        /// <param name="aurora">Aurora 환경 인터페이스</param>
        /// <param name="deviceId">장치 ID</param>
        /// <param name="settingId">설정 ID</param>
        public UCACSDeviceViewModel(IAuroraEnvironment aurora, string deviceId, string settingId)
        {
            _env = aurora;
            _dev = aurora.DeviceManager[deviceId] as ACSDevice;
            _settingId = settingId;
            _setting = aurora.SettingEntry[settingId] as ACSDeviceSetting;
            // Prefixed so the binding reads it as a file URI. The setting must be an
            // ACSDeviceSetting, otherwise _setting is null and this throws.
            HelpImagePath = "file:///" + _setting.HelpImagePath;
            _monitorTimer = new DispatcherTimer();
            _monitorTimer.Tick += OnMonitoring;
            _monitorTimer.Interval = TimeSpan.FromMilliseconds(100);

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_BufferStart = new DelegateCommand(OnBufferStart);
            CMD_BufferStop = new DelegateCommand(OnBufferStop);
            CMD_VariableValueWrite = new DelegateCommand(OnVariableValueWrite);

            // Buffers numbered -1 are left out; the buffer handlers also ignore -1.
            this.BufferInfoList = new BufferInfoCollection(_setting.BufferInfoList.Where(item => item.BufferNo != -1));
            // Variables with an empty name are left out of the shown list.
            this.VariableValueList = new VariableValueCollection(_setting.VariableValueList.Where(item => item.VariableValueName != string.Empty));

            // Each shown variable gets its position as Index; for example, the third shown variable
            // gets Index 2. The shown items are the setting's own entries, so the setting keeps it.
            for (int i = 0; i < VariableValueList.Count; i++)
                VariableValueList[i].Index = i;

            // Saved on every construction so the stored indices match the ones just assigned.
            aurora.SettingEntry.Save(settingId, _setting, "IndexUpdator");
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// 선택된 버퍼를 레퍼런스로 하는 변수항목의 속성 변경
        /// </summary>
        private void UpdateSelectedReference()
        {
            // Without a selection, or for buffer -1, the existing marks stay as they are.
            if (this.SelectedBufferInfo == null) return;

            int refBuffer = this.SelectedBufferInfo.BufferNo;
            if (refBuffer == -1) return;

            // Marks exactly the variables that reference the selected buffer and clears all
            // others. Refresh makes the view re-read the marks.
            foreach (VariableValue item in this.VariableValueList)
                item.IsSelectReference = item.ReferenceBuffer == refBuffer;
            CollectionViewSource.GetDefaultView(this.VariableValueList).Refresh();
        }

        /// <summary>
        /// Buffer Start Handler
        /// </summary>
        /// <param name="obj"></param>
        private void OnBufferStart(object obj)
        {
            // Runs only with a device, a BufferInfo parameter whose number is not -1, and the
            // operator's confirmation.
            if (_dev == null) return;
            BufferInfo buffInfo = obj as BufferInfo;

            if (buffInfo != null)
            {
                if (buffInfo == null || buffInfo.BufferNo == -1) return;

                if (MessageUtil.ShowYesNoMessageDialog("실행", "실행하시겠습니까?"))
                {
                    // BufferNo is cast straight to the SPiiPlus ProgramBuffer enum and must be a
                    // buffer the controller has.
                    _dev.RunBuffer((ACS.SPiiPlusNET.ProgramBuffer)buffInfo.BufferNo, buffInfo.Label);
                }
            }
        }

        /// <summary>
        /// Buffer Stop Handler
        /// </summary>
        /// <param name="obj"></param>
        private void OnBufferStop(object obj)
        {
            if (_dev == null) return;
            BufferInfo buffInfo = obj as BufferInfo;

            if (buffInfo != null)
            {
                if (buffInfo == null || buffInfo.BufferNo == -1) return;

                if (MessageUtil.ShowYesNoMessageDialog("실행", "실행하시겠습니까?"))
                {
                    // Same preconditions as starting; stopping passes only the buffer number, with
                    // no label.
                    _dev.StopBuffer((ACS.SPiiPlusNET.ProgramBuffer)buffInfo.BufferNo);
                }
            }
        }

        /// <summary>
        /// Variable Value 입력 Hnadler
        /// </summary>
        /// <param name="obj"></param>
        private void OnVariableValueWrite(object obj)
        {
            // Checks run in order: a selection, non-empty text, 'W' in Authority, then, after the
            // confirmation, a number in the text. Each failure shows a message and writes nothing.
            if (SelectedVariableValue == null)
            {
                System.Windows.MessageBox.Show("선택된 셀이 없습니다.");
                return;
            }
            if (string.IsNullOrEmpty(WriteText))
            {
                System.Windows.MessageBox.Show("입력된 Text가 없습니다.");
                return;
            }
            if (!SelectedVariableValue.Authority.Contains("W"))
            {
                System.Windows.MessageBox.Show("쓰기 권한이 없습니다.");
                return;
            }

            // The confirmation shows the raw text as typed, before parsing.
            if (!MessageUtil.ShowYesNoMessageDialog("입력", "'" + WriteText + "'을 입력하시겠습니까?")) return;

            double value;
            if (!double.TryParse(WriteText, out value))
            {
                System.Windows.MessageBox.Show("입력된 Text가 숫자가 아닙니다.");
                return;
            }
            _dev.WriteVariable(SelectedVariableValue.VariableValueName, value);
            // The input is cleared only after the write call returns; if it throws, the text
            // stays.
            WriteText = string.Empty;
        }

        /// <summary>
        /// 모니터링
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMonitoring(object sender, EventArgs e)
        {
            // No reads while the device is inactive.
            if (_dev.IsActivated == false)
                return;

            foreach (VariableValue item in this.VariableValueList)
            {
                if (item.VariableValueName == string.Empty)
                    continue;
                // Every named variable is read on each tick, as a real when its DataType holds 'R'
                // (as UpdateGlobalParameter does), else as an integer; a failed read shows 0.
                if (item.DataType.Contains("R"))
                {
                    _dev.ReadVariableReal(item.VariableValueName, out double real);
                    item.Value = real;
                }
                else item.Value = _dev.ReadVariableInt(item.VariableValueName);
            }
        }

        /// <summary>
        /// Global Parameter 업데이트
        /// </summary>
        /// <param name="data">Command Parameter</param>
        public void UpdateGlobalParameter(object data)
        {
            VariableValue item = data as VariableValue;
            if (item != null)
            {
                if (MessageUtil.ShowYesNoMessageDialog("업데이트", "상태를 업데이트하시겠습니까?"))
                {
                    // Type codes: 'I' stores an int, 'R' a double; a type containing both letters
                    // ends with the double.
                    if (item.DataType.Contains("I")) item.Value = (int)_dev.ReadVariable(item.VariableValueName);
                    if (item.DataType.Contains("R")) item.Value = (double)_dev.ReadVariable(item.VariableValueName);
                    // Refresh makes the grid re-read the updated item.
                    CollectionViewSource.GetDefaultView(this.VariableValueList).Refresh();
                }
            }
        }

        /// <summary>
        /// 창의 표시 여부가 변경될 때 호출
        /// </summary>
        /// <param name="obj"></param>
        private void VisibleChanged(object obj)
        {
            // The variable monitor runs only while the view is shown.
            if ((bool)obj)
                _monitorTimer.Start();
            else
                _monitorTimer.Stop();
        }

        #endregion Private Methods
    }
}

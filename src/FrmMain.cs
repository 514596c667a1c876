/*
 * Holds the private state of the program's main Windows Forms window: two UI timers, an integer
 * and a DateTime with no initializer, and a long list of references to the window's controls. The
 * list includes tab pages, split containers, gauges, LEDs, charts, labels, text boxes, radio
 * buttons, check boxes, numeric inputs and buttons. Every field is private, so only FrmMain's own
 * members can reach them. None has an initializer, so each control reference is null and each
 * value field holds its default until the class assigns it.
 */
using BMSBatteryDAL;
using BMSBatteryModels;
using Microsoft.Win32;
using NPOI.HSSF.Util;
using SeeSharpTools.JY.GUI;
using System;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using ZXing;
using System.IO.Compression;

namespace TorvaLio
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Written with its full namespace because the file also imports System.Threading, which
        /// has its own Timer type. An unqualified Timer would be ambiguous and fail to compile. A
        /// Windows Forms timer raises Tick on the thread running the form's message loop, so a Tick
        /// handler can touch the controls below without marshalling. It does not fire until it is
        /// started or Enabled is set to true.
        /// </summary>
        private System.Windows.Forms.Timer UpdateTimer;
        /// <summary>
        /// A second, independent Windows Forms timer. Its Interval and Enabled state are separate
        /// from UpdateTimer, so starting or stopping one has no effect on the other.
        /// </summary>
        private System.Windows.Forms.Timer ChartTimer;
        /// <summary>
        /// Plain int with no initializer, so it reads 0 until the class assigns it.
        /// </summary>
        private int fsLen;
        /// <summary>
        /// Defaults to DateTime.MinValue until assigned. A time difference taken against it before
        /// then spans roughly two thousand years rather than a few seconds.
        /// </summary>
        private DateTime BootLoadStart;
        /// <summary>
        /// Split containers divide the window into resizable panes. Each holds two panels, and
        /// splitter positions can be changed by the user at run time.
        /// </summary>
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        /// <summary>
        /// ld_State is an LED control. Its namespace is not written out here, so it resolves
        /// through one of the file's using directives.
        /// </summary>
        private LED ld_State;
        private TextBox txt_DevAdd;
        private ComboBox cmb_Port;
        private Label label3;
        private Label label1;
        private Button btn_Connect;
        private SplitContainer splitContainer3;
        /// <summary>
        /// The BMSBatteryUserControl prefix is written in full on these types because no using
        /// directive imports that name.
        /// </summary>
        private BMSBatteryUserControl.Battery bty_Res;
        private BMSBatteryUserControl.Gauge gague_Voltage;
        private Label label11;
        private Label lbl_TotalCurrent;
        private Label label10;
        private Label label7;
        private Label label9;
        private Label label6;
        /// <summary>
        /// Each tp_ field below is a TabPage. Several identifiers use non-ASCII letters, which C#
        /// accepts as ordinary identifier characters. Renaming one means changing every reference
        /// to that exact spelling.
        /// </summary>
        private TabControl MainTab;
        private TabPage tp_数据监控;
        private TabPage tp_图表分析;
        private TabPage tp_常规设置;
        private TabPage tp_报警信息;
        private TabPage tp_参数设置;
        private TabPage tp_固件更新;
        /// <summary>
        /// An ImageList shares one image size and colour depth across all its images. Controls that
        /// use it refer to images by index or key.
        /// </summary>
        private ImageList imageList1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private BMSBatteryUserControl.Gauge gague_Current;
        private ToolStripStatusLabel toolStripStatusLabel4;
        private ToolStripStatusLabel tsl_time;
        private Label label21;
        private BMSBatteryUserControl.PanelHead panelHead3;
        /// <summary>
        /// OpenFileDialog.ShowDialog returns DialogResult.OK only when the user picks a file. The
        /// FileName property should be read only after that result.
        /// </summary>
        private OpenFileDialog openFileDialog1;
        private BMSBatteryUserControl.PanelHead panelHead1;
        private Label lbl_Section;
        private Label lbl_TotalSection;
        /// <summary>
        /// Pro_Update is a ProcessEllipse from the BMSBatteryUserControl library. Its behaviour is
        /// defined there, not in this class.
        /// </summary>
        private BMSBatteryUserControl.ProcessEllipse Pro_Update;
        /// <summary>
        /// These PictureBox fields and the ones further down only display images. A PictureBox
        /// takes no keyboard focus and receives no text input.
        /// </summary>
        private PictureBox pic_SendFirmware;
        private PictureBox pic_Receive0x43;
        private PictureBox pic_Send0x31;
        private PictureBox pic_Send0x20;
        private PictureBox pic_HighBaud;
        private PictureBox pic_Restart;
        private PictureBox pic_Import;
        private Label label13;
        private Label label14;
        private Label label12;
        private Label label15;
        private Label label16;
        private Button btn_OneKey;
        private Button btn_FileSelect;
        private Label label17;
        private Label lbl_UpdateTime;
        private Label label8;
        private Label label120;
        private Label label19;
        private Label label265;
        private BMSBatteryUserControl.TextShow textShow2;
        private BMSBatteryUserControl.TextShow textShow1;
        private BMSBatteryUserControl.TextShow textShow7;
        private BMSBatteryUserControl.PanelHead panelHead4;
        private BMSBatteryUserControl.StatusShow statusShow1;
        private BMSBatteryUserControl.PanelHead panel_Alarm;
        private BMSBatteryUserControl.StatusShow statusShow8;
        private BMSBatteryUserControl.StatusShow statusShow9;
        private BMSBatteryUserControl.StatusShow statusShow12;
        private BMSBatteryUserControl.StatusShow statusShow13;
        private BMSBatteryUserControl.StatusShow statusShow14;
        /// <summary>
        /// TextSetShow fields are custom controls from the BMSBatteryUserControl library. How they
        /// parse or validate a value is defined in that library, not here.
        /// </summary>
        private BMSBatteryUserControl.TextSetShow tss_充电电流保护;
        private BMSBatteryUserControl.TextSetShow tss_功率板温度恢复;
        private BMSBatteryUserControl.TextSetShow tss_功率板温度保护;
        private BMSBatteryUserControl.TextSetShow tss_充电失效电压;
        private BMSBatteryUserControl.TextSetShow tss_充电恢复电压;
        private BMSBatteryUserControl.TextSetShow tss_充电保护电压;
        private BMSBatteryUserControl.StatusShow statusShow15;
        private BMSBatteryUserControl.StatusShow statusShow7;
        private Label lbl_MachineCode;
        private Label lbl_FactoryTime;
        private Label label31;
        /// <summary>
        /// Two ToolStripStatusLabel fields here, lbl_Version and the lbl_LockState ones further
        /// down, carry lbl_ names like the Label fields. Despite the shared prefix, they are
        /// status-strip items rather than Label controls. A ToolStripStatusLabel is not a Control,
        /// so Control-only members such as Invoke are not available on it.
        /// </summary>
        private ToolStripStatusLabel lbl_Version;
        private TextBox txt_Temp;
        private BMSBatteryUserControl.TextShow ts_VoltageDiff;
        private BMSBatteryUserControl.TextShow ts_TempMin;
        private BMSBatteryUserControl.TextShow ts_VoltageMin;
        private BMSBatteryUserControl.TextShow ts_TempMax;
        private BMSBatteryUserControl.TextShow ts_VoltageMax;
        private Label label30;
        private TabPage tp_批量生产;
        private ToolStripStatusLabel toolStripStatusLabel5;
        private TableLayoutPanel tlp_Voltage;
        private Label label32;
        private Panel pnl_Voltage;
        private Label lbl_TotalVoltage;
        private Label label5;
        private Label label2;
        private Label lbl_Name;
        private Label lbl_State;
        private ToolStripStatusLabel toolStripStatusLabel6;
        private BMSBatteryUserControl.StatusShow statusShow10;
        private Label lbl_Min;
        private Label lbl_Max;
        private LED led4;
        private LED led3;
        private LED led2;
        private LED led1;
        private Label label22;
        private Label label20;
        private Label label18;
        private Label label4;
        private BMSBatteryUserControl.PanelHead phd_set;
        private Button btn_PwdModify;
        private Button btn_Mode3;
        private Button btn_Reset;
        private Button btn_Mode2;
        private Button btn_Restart;
        private Button btn_Mode1;
        private BMSBatteryUserControl.PanelHead phd_OtherSet2;
        private Button btn_OneKeySleep;
        private BMSBatteryUserControl.TextSetShow textSetShow24;
        private BMSBatteryUserControl.TextSetShow textSetShow22;
        private BMSBatteryUserControl.TextSetShow tss_充电过流延时;
        private SplitContainer splitContainer4;
        private Label lbl_Total;
        private Label lbl_Current;
        private Label lbl_Voltage;
        private Button btn_Start;
        private Label label52;
        private Label label51;
        private Label label50;
        /// <summary>
        /// MainChart is a StripChartX, a chart control whose type resolves through the file's using
        /// directives.
        /// </summary>
        private StripChartX MainChart;
        private Label label54;
        private Label label53;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ToolStripStatusLabel lbl_LockState;
        private ToolStripStatusLabel lbl_LockTime;
        private ToolStripStatusLabel toolStripStatusLabel9;
        private BMSBatteryUserControl.StatusShow statusShow21;
        private BMSBatteryUserControl.StatusShow statusShow20;
        private Label label60;
        private Label label24;
        private Label label59;
        private Label label39;
        private BMSBatteryUserControl.StatusShow statusShow19;
        private Label label55;
        private Label label56;
        private Label label44;
        private Label label49;
        private BMSBatteryUserControl.StatusShow statusShow18;
        private Label label58;
        private Label label42;
        private Label label57;
        private Label label43;
        private Label label40;
        private Label label41;
        private TabPage tp_租赁设置;
        private BMSBatteryUserControl.PanelHead panelHead2;
        private Button btn_Zuling;
        private Label label61;
        private Label lbl_ZulingState;
        private Label lbl_days;
        private Label label74;
        private Label label78;
        private TextBox txt_ZulingSet;
        private Label label65;
        private Label label64;
        private Label label63;
        private Label label62;
        private Button btn_ClearDay;
        private PictureBox MainPic;
        private ComboBox cmb_Language;
        private Button btn_NormalMode;
        private Label label67;
        private Button btn_Modify;
        private Label label71;
        private Label label72;
        private Button btn_ZulingMode;
        private Panel panel_Zuling;
        private BMSBatteryUserControl.TextSetShow tss_低温加热温度设置;
        private LED ledHeater1;
        private LED ledHeater3;
        private Label label81;
        private Label label80;
        private LED ledHeater2;
        private LED ledHeater0;
        private Label label76;
        private Label label68;
        private Button btn_ClearRecord;
        private ToolStripStatusLabel toolStripStatusLabel7;
        private ToolStripStatusLabel lbl_ConnectState;
        private Label label90;
        private Label label88;
        private Label label87;
        /// <summary>
        /// RadioButtons with the same direct parent container form one exclusive group, so checking
        /// one automatically unchecks its siblings. Which buttons share a group depends on their
        /// parent control, not on their order or numbering in this list.
        /// </summary>
        private RadioButton radioButton17;
        private RadioButton radioButton16;
        private RadioButton radioButton15;
        private RadioButton radioButton14;
        private RadioButton radioButton9;
        private RadioButton radioButton13;
        private RadioButton radioButton8;
        private RadioButton radioButton12;
        private RadioButton radioButton7;
        private RadioButton radioButton11;
        private RadioButton radioButton6;
        private RadioButton radioButton10;
        private RadioButton radioButton5;
        private RadioButton radioButton4;
        private RadioButton radioButton3;
        private RadioButton radioButton2;
        /// <summary>
        /// Panel_Control and the other Panel fields are plain containers. Disabling a Panel
        /// disables every control inside it.
        /// </summary>
        private Panel Panel_Control;
        private Label label23;
        private Label label86;
        private Button btn_VerifyCurrent;
        /// <summary>
        /// A NumericUpDown's Value is a decimal limited to the Minimum..Maximum range, which
        /// defaults to 0..100. Setting Value outside that range in code throws
        /// ArgumentOutOfRangeException. For example, assigning 150 with the default range fails
        /// rather than being clamped.
        /// </summary>
        private NumericUpDown num_Current;
        private Button btn_LiechiProtocal;
        private Button btn_DownLoad;
        private NumericUpDown num_MachineCode;
        private Button btn_SaveConfig;
        /// <summary>
        /// A DateTimePicker's Value must lie between MinDate and MaxDate. Assigning a date outside
        /// that window throws ArgumentOutOfRangeException.
        /// </summary>
        private DateTimePicker dtp_Date;
        private Button btn_OpenConfig;
        private Label label89;
        private Button btn_PrintCode;
        private Label label79;
        private Button btn_TowerProtocal;
        private Label lbl_actual12;
        private Label label77;
        private TextBox txt_set1;
        private TextBox txt_set11;
        private Button btn_SetMachineCode;
        private Label lbl_actual11;
        private TextBox txt_set2;
        private Label lbl_actual10;
        private TextBox txt_set3;
        private Label label85;
        private Label label25;
        private Label label73;
        private Label label45;
        private Label label75;
        private Label label46;
        private TextBox txt_set10;
        private Label lbl_Copy;
        private TextBox txt_set9;
        private Label label29;
        private Label lbl_actual6;
        private Label label33;
        private Label lbl_actual7;
        private Label label34;
        private Label label69;
        private Label label35;
        private Label label70;
        private Label label36;
        private TextBox txt_set8;
        private Label label37;
        private TextBox txt_set7;
        private Label label82;
        private PictureBox pictureBox7;
        private Label label84;
        private PictureBox pictureBox6;
        private Label lbl_actual1;
        private PictureBox pictureBox13;
        private Label lbl_actual4;
        private PictureBox pictureBox12;
        private Label lbl_actual3;
        private PictureBox pictureBox11;
        private Label lbl_actual2;
        private PictureBox pictureBox5;
        private Label lbl_actual5;
        private PictureBox pictureBox10;
        private Label lbl_actual8;
        private PictureBox pictureBox4;
        private TextBox txt_set4;
        private PictureBox pictureBox9;
        private TextBox txt_set5;
        private PictureBox pictureBox3;
        private TextBox txt_set6;
        private PictureBox pictureBox8;
        /// <summary>
        /// A TextBox's Text property returns an empty string rather than null when nothing has been
        /// typed. Assigning null to it also leaves an empty string.
        /// </summary>
        private TextBox txt_setPwd;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private TextBox txt_actualPwd;
        private BMSBatteryUserControl.TextShow textShow4;
        private BMSBatteryUserControl.TextShow textShow3;
        private Label label48;
        private Label lbl_actual9;
        private TextBox txt_set12;
        private Label label66;
        private PictureBox pictureBox15;
        private PictureBox pictureBox14;
        private Button btn_WriteAll;
        private RadioButton radioButton1;
        private Button btn_Copy;
        private Label label38;
        private PictureBox pictureBox16;
        private Button btn_ReadBT;
        private Label lbl_BTCode;
        private Label label96;
        private Label label97;
        private Label label95;
        private TextBox txt_CompanySet;
        private TextBox txt_CycleSet;
        private Button btn_SetBT;
        private Label txt_BlueToothCodeGet;
        private ToolStripStatusLabel toolStripStatusLabel8;
        private Label label100;
        private TextBox txt_Voltage;
        private Button btn_Save;
        private Button btn_Open;
        private Button btn_LiechiProtocal2;
        private Label label101;
        private Button btn_TowerProtocal2;
        private BMSBatteryUserControl.PanelHead panelHead6;
        private Label label123;
        private Label label127;
        private Label label125;
        private Label label121;
        private Label label128;
        private Label label118;
        private Label label115;
        private Label lbl_GPS;
        private Label lbl_NET;
        private Label lbl_SIM;
        private Label lbl_CONNECT;
        private Label lbl_SERVER;
        private Label lbl_DevCode;
        private Label lbl_GPSVER;
        private Button btn_ReadGPS;
        private Button btn_WriteServer;
        private TextBox txt_Server;
        private Label label130;
        private NumericUpDown num_PrintCount;
        private Label lbl_BTPrint;
        private RadioButton radioButton18;
        private Label lbl_Alarm;
        private Label label28;
        private Label lbl_CellCount;
        private BMSBatteryUserControl.StatusShow statusShow2;
        private BMSBatteryUserControl.StatusShow statusShow6;
        private BMSBatteryUserControl.StatusShow statusShow5;
        private BMSBatteryUserControl.StatusShow statusShow4;
        private BMSBatteryUserControl.StatusShow statusShow3;
        private TabControl tabControl1;
        private TabPage tp_充放电设置;
        private TabPage tp_温度均衡设置;
        private BMSBatteryUserControl.TextSetShow tss_放电恢复电压;
        private BMSBatteryUserControl.TextSetShow tss_放电过流保护;
        private BMSBatteryUserControl.TextSetShow tss_放电过流延时;
        private BMSBatteryUserControl.TextSetShow tss_放电失效电压;
        private BMSBatteryUserControl.TextSetShow tss_低温加热恢复值;
        private BMSBatteryUserControl.TextSetShow tss_均衡温度恢复;
        private BMSBatteryUserControl.TextSetShow tss_均衡温度保护;
        private BMSBatteryUserControl.TextSetShow tss_放电保护电压;
        private BMSBatteryUserControl.TextSetShow tss_充电器电流设置;
        private BMSBatteryUserControl.TextSetShow tss_放电峰值保护;
        private Label label109;
        private Label label107;
        private Label label47;
        private Label label27;
        private Label label26;
        private Label label122;
        private Label label119;
        private Label label117;
        private TextBox txt_BlueToothName;
        private Button btn_WriteBlueToothName;
        private LED led8;
        private LED led7;
        private Label label132;
        private Label label129;
        private LED led6;
        private LED led5;
        private Label label99;
        private Label label83;
        private TextBox txt_Password;
        private TextBox txt_BlueToothCode;
        private Button btn_WriteBlueTooth;
        private Button btn_ReadBlueTooth;
        private Label label92;
        private TextBox txt_Capcity;
        private TextBox txt_BT;
        /// <summary>
        /// A ComboBox reports SelectedIndex -1 and SelectedItem null while no entry is chosen. Code
        /// reading these controls must handle that state.
        /// </summary>
        private ComboBox cmb_BitCount;
        private Label label94;
        private Label label134;
        private Label label133;
        private ComboBox cmb_Type;
        private Label label135;
        private Label label93;
        private TextBox txt_InitPwd;
        private Label label137;
        private Label label136;
        private Label label138;
        private TextBox txt_Date;
        private BMSBatteryUserControl.TextSetShow tss_总电压恢复值;
        private BMSBatteryUserControl.TextSetShow tss_总电压保护值;
        /// <summary>
        /// Down_progress is a ProgressBar. Its Value must stay within Minimum..Maximum, 0..100 by
        /// default, or the setter throws ArgumentOutOfRangeException. Any step count therefore has
        /// to be scaled into that range, for example 37 of 74 steps becomes 50.
        /// </summary>
        private ProgressBar Down_progress;
        private Button btn_PrintMachine;
        private TextBox txt_Key2;
        private TextBox txt_Key1;
        private Label lbl_ICCID;
        private Label label139;
        /// <summary>
        /// CheckBoxes, unlike the radio buttons above, are independent of one another. chk_BTAuto
        /// and each of chk_Bit0 to chk_Bit3 can be checked in any combination; for the four
        /// numbered boxes alone, that gives sixteen possible states.
        /// </summary>
        private CheckBox chk_BTAuto;
        private TabPage tp_温度传感器启用开关;
        private CheckBox chk_Bit3;
        private CheckBox chk_Bit2;
        private CheckBox chk_Bit1;
        private CheckBox chk_Bit0;
        private Button btn_Write;
        private Button btn_Read;
        private Label label113;
        private BMSBatteryUserControl.TextSetShow tss_压差启控值;
        private BMSBatteryUserControl.TextSetShow tss_压差保护值;
        private BMSBatteryUserControl.TextSetShow tss_均衡精度;
        private BMSBatteryUserControl.TextSetShow tss_BMS静态功耗;
        private BMSBatteryUserControl.TextSetShow tss_均衡电流百分比;
        private BMSBatteryUserControl.TextSetShow tss_均衡截止电压;
        private BMSBatteryUserControl.TextSetShow tss_均衡启控电压;
        private BMSBatteryUserControl.TextSetShow tss_电池容量设置;
        private BMSBatteryUserControl.TextSetShow tss_电池串数设置;
        private BMSBatteryUserControl.TextSetShow tss_低容量报警;
        private Label label111;
        private BMSBatteryUserControl.TextSetShow tss_电池温度恢复;
        private BMSBatteryUserControl.TextSetShow tss_电池温度保护;
        private BMSBatteryUserControl.TextSetShow tss_放电低温恢复值;
        private BMSBatteryUserControl.TextSetShow tss_放电低温保护值;
        private BMSBatteryUserControl.TextSetShow tss_充电低温恢复;
        private BMSBatteryUserControl.TextSetShow tss_充电高温恢复;
        private BMSBatteryUserControl.TextSetShow tss_充电高温保护;
        private BMSBatteryUserControl.TextSetShow tss_充电低温保护;
        private BMSBatteryUserControl.PanelHead panelHead5;
        /// <summary>
        /// toggle_SOC is a Toggle control from the BMSBatteryUserControl library. Its on/off
        /// behaviour is defined in that library.
        /// </summary>
        private BMSBatteryUserControl.Toggle toggle_SOC;
        private Label label102;
        private Panel panel_SOC;
        private Label lbl_SOC60;
        private Label label106;
        private Label label131;
        private Label label103;
        private Label label116;
        private Label label105;
        private Label lbl_SOC20;
        private Label label114;
        private Label lbl_SOC40;
        private Label label112;
        private Label lbl_SOC80;
        private Label label110;
        private Label label91;
        private Label label104;
        private Label label108;
        private Label label124;
        private Label label98;
        private BMSBatteryUserControl.TextSetShow tss_SOC60;
        private BMSBatteryUserControl.TextSetShow tss_SOC80;
        private BMSBatteryUserControl.TextSetShow tss_SOC40;
        private BMSBatteryUserControl.TextSetShow tss_SOC20;
        private BMSBatteryUserControl.TextSetShow tss_SOC0;
        private RadioButton radioButton20;
        private RadioButton rdb_ProtocolTT;
        /// <summary>
        /// chk_SOC is a CheckBox and socPanel a Panel. Enabling or disabling socPanel applies to
        /// every control inside it.
        /// </summary>
        private CheckBox chk_SOC;
        private Panel socPanel;
        /// <summary>
        /// cmb_Power follows the same ComboBox rule as cmb_BitCount: SelectedIndex is -1 until an
        /// entry is chosen.
        /// </summary>
        private ComboBox cmb_Power;
        private Label label126;
        private BMSBatteryUserControl.TextSetShow textSetShow1;
        private BMSBatteryUserControl.TextSetShow textSetShow2;
        /// <summary>
        /// These closing fields are ordinary Labels. Like the other controls, they are null until
        /// assigned and can be updated directly only from the form's UI thread.
        /// </summary>
        private Label lbl_BatteryCount;
        private Label label141;
    }
}

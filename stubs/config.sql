-- Stand-in for Config.mdb, the system's Access database: the tables that Setupmaker reads, for PostgreSQL, with no rows.
CREATE TABLE XProcessor (
    Number integer, LinkNumber integer, XProcessorNumber integer, Comment varchar, Type integer, SubType integer,
    NumberOfBoards integer, TypeProtocol integer, Disable boolean, UseOrderPrinter boolean, ComPort integer,
    ProtocolList varchar, MasterClockUpdate boolean, UseLocalTime boolean, IPAddress varchar, Port integer,
    "1131_CycleTime" integer, CopyOfNr integer, MapName varchar, StatusTextNr integer, SC_1131_DT varchar,
    "1131_UseLocalNr" boolean, XPName varchar, CreateAutoTag varchar, VirtualXP boolean, UseRange boolean,
    RangeFrom integer, RangeTo integer, MGNumber integer, UseMiniGuard boolean, AutoDisplayDeviation boolean,
    "1131_Lock" boolean, RetainIntervalTime integer, LabelText1 varchar, LabelText1_Alt varchar, LabelText2 varchar,
    LabelText2_Alt varchar, LabelText3 varchar, LabelText3_Alt varchar, LabelText4 varchar, LabelText4_Alt varchar,
    "1131_CodeSize" integer, "1131_RAMSIze" integer, BackupProc integer, VLANMode boolean, Use1131IOSList boolean,
    Use1131IOModuleList boolean, DisableReceiveRetainsXP boolean, DisableXP boolean, RunsAtPCName varchar
);
CREATE TABLE Channels (XProcessorNumber integer);
CREATE TABLE Boards (XProcessorNumber integer);
CREATE TABLE "1131 List" (XProcessorNumber integer);
CREATE TABLE "1131_Symbol_Alias" (XProcessorNumber integer);
CREATE TABLE "Chan Limit Bias" (XProcessorNumber integer);
CREATE TABLE "RXP List" (XProcessorNumber integer, XProcessorNrTo integer);
CREATE TABLE MulticastGeneral (ID serial);

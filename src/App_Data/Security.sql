-- Security database schema (SQLite, standing in for the SQL Server database).
-- One table per entity, no foreign keys. GUID columns are text (BinaryGUID=False).
-- Ids are AUTOINCREMENT: like an IDENTITY column, a deleted row's Id is never given to a new row.
-- Create the database with: sqlite3 src/App_Data/Security.db < src/App_Data/Security.sql

CREATE TABLE NguoiDung (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DonViId INT,
    TenDangNhap NVARCHAR(255),
    TenDayDu NVARCHAR(255),
    MatKhau NVARCHAR(255),
    Photo NVARCHAR(500),
    HoVaTenDem NVARCHAR(255),
    HocHamHocViVietTat NVARCHAR(50),
    SoDT NVARCHAR(50),
    Ten NVARCHAR(255),
    Email NVARCHAR(255),
    NgaySinh DATETIME,
    NguoiQuanLyId INT,
    KhongChoDangNhap BIT DEFAULT 0,
    KhongChoDoiMatKhau BIT,
    DoiMatKhauKhiDangNhapLanDau BIT,
    MatKhauKhongHetHan BIT,
    NgayDangNhapCuoiCung DATETIME,
    DangNhapLanDau BIT,
    GioiTinh BIT,
    SoCMND NVARCHAR(50),
    NgayCapCMND DATETIME,
    NoiCapCMND NVARCHAR(255),
    QuocTich NVARCHAR(100),
    TinhThanh INT,
    QuanHuyen INT,
    PhuongXa INT,
    DiaChi NVARCHAR(500),
    NguyenQuan NVARCHAR(500),
    NDD_Ten NVARCHAR(255),
    NDD_NgaySinh DATETIME,
    NDD_GioiTinh BIT,
    NDD_QuocTich NVARCHAR(100),
    NDD_TinhThanh INT,
    NDD_QuanHuyen INT,
    NDD_PhuongXa INT,
    NDD_DiaChi NVARCHAR(500),
    SoDKKD NVARCHAR(100),
    SoQuyetDinhThanhLap NVARCHAR(100),
    NgayCapQuyetDinh DATETIME,
    MaSoThue NVARCHAR(50),
    SoFax NVARCHAR(50),
    Website NVARCHAR(255),
    DaXoa BIT DEFAULT 0,
    Loai NVARCHAR(50),
    IsToChuc BIT,
    MaNguoiDung NVARCHAR(50),
    GhiChu NVARCHAR(1000),
    SoCCCD NVARCHAR(50),
    IsRegisSinged BIT,
    IsRegisSignRep BIT,
    IsSignedPublic BIT,
    NgayDangKyNoiBo DATETIME,
    HRMOid NVARCHAR(36),
    DisplayName NVARCHAR(255) GENERATED ALWAYS AS (trim(ifnull(HoVaTenDem, '') || ' ' || ifnull(Ten, ''))),
    TenTruyCap NVARCHAR(255) GENERATED ALWAYS AS (TenDangNhap),
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP,
    UpdatedOn DATETIME
);

CREATE TABLE PhongBan (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    MaPhongBan NVARCHAR(50),
    ThuTu INT,
    DiaChi NVARCHAR(500),
    SoDT NVARCHAR(50),
    Email NVARCHAR(255),
    Photo NVARCHAR(500),
    PhongBanParentId INT,
    PhongBanTheoNhomParentId INT,
    Loai NVARCHAR(50),
    ThuocDonViId INT,
    SoDTCanBo NVARCHAR(50),
    SoDTDDCoQuan NVARCHAR(50),
    EmailCanBo NVARCHAR(255),
    EmailNguoiDungDauCQ NVARCHAR(255),
    EmailCCHC1 NVARCHAR(255),
    EmailCCHC2 NVARCHAR(255),
    TenDonViSMS NVARCHAR(255),
    MaBuuDien NVARCHAR(50),
    IsNhanHSLienThong BIT,
    IsNotUse BIT,
    CapTiepNhan INT,
    IsDelete BIT,
    HRMOid NVARCHAR(36),
    HRMChaOid NVARCHAR(36),
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE NhanVien (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    NguoiDungId INT,
    PhongBanId INT,
    ChucVuId INT,
    ChucVuText NVARCHAR(255),
    ThuocDonViId INT,
    LoaiChucVu NVARCHAR(50),
    ThuTu INT,
    IsDelete BIT,
    NguoiDaiDienPB BIT DEFAULT 0,
    HRMHoSoOid NVARCHAR(36),
    HRMBoPhanOid NVARCHAR(36),
    HRMChucVuOid NVARCHAR(36),
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE ChucVu (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    ThuocDonViId INT,
    HRMOid NVARCHAR(36),
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE NhomQuyen (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    MoTa NVARCHAR(1000),
    IsSystem BIT NOT NULL DEFAULT 0,
    ThuocDonViId INT,
    AppId INT,
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE NhomLamViec (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    ThuocDonViId INT,
    AppId INT,
    IsSystem BIT NOT NULL DEFAULT 0,
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE NguoiDungThuocNhomQuyen (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    NguoiDungId INT,
    NhomQuyenId INT,
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE NguoiDungThamGiaNhom (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    NguoiDungId INT,
    NhomLamViecId INT,
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE PhanMem (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    ControllerName NVARCHAR(255),
    ActionName NVARCHAR(255),
    Loai NVARCHAR(50),
    MoTa NVARCHAR(1000),
    ParentId INT,
    AppId INT,
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE PhanQuyen (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DoiTuongSuDungId INT,
    TenDoiTuongSuDung NVARCHAR(255),
    LoaiDoiTuongSuDung NVARCHAR(50),
    DoiTuongDuocPhanQuyenId NVARCHAR(255),
    ChucNangId INT,
    TenChucNang NVARCHAR(255),
    ControllerName NVARCHAR(255),
    ActionName NVARCHAR(255),
    ChoPhep BIT,
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE ChucNang (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    ControllerName NVARCHAR(255),
    ActionName NVARCHAR(255),
    MoTa NVARCHAR(1000),
    DoiTuongDuocPhanQuyenId NVARCHAR(255)
);

CREATE TABLE DoiTuongDuocPhanQuyen (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    MoTa NVARCHAR(1000),
    IdTuCap NVARCHAR(255)
);

CREATE TABLE Menu (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    DuongDan NVARCHAR(500),
    An BIT DEFAULT 0,
    MenuChaId INT,
    ThuTu INT,
    TenIcon NVARCHAR(255)
);

CREATE TABLE DonViHanhChinh (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    ThuTu INT,
    ChaId INT,
    Cap NVARCHAR(50),
    MaQuyDinh NVARCHAR(50),
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE DonViPhanMem (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DonViId INT,
    AppId INT
);

CREATE TABLE ConfigRouteLink (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AppName NVARCHAR(255),
    AppLink NVARCHAR(500),
    AppApiLink NVARCHAR(500),
    IsSystem BIT NOT NULL DEFAULT 0
);

CREATE TABLE CauHinhChung (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Loai NVARCHAR(255),
    DonViId INT,
    GiaTri NVARCHAR(4000),
    TenApp NVARCHAR(255),
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE DanhSachNgayNghi (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TenKyNghi NVARCHAR(255),
    ThoiGianBatDau DATETIME,
    ThoiGianKetThuc DATETIME,
    DonViId INT,
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE BanDich (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TuKhoa NVARCHAR(500),
    Dich NVARCHAR(4000),
    MoTa NVARCHAR(1000),
    NgonNguId INT,
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE NgonNgu (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Ten NVARCHAR(255),
    KyHieu NVARCHAR(50),
    KichHoat BIT NOT NULL DEFAULT 0,
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE RefreshToken (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    KeyId NVARCHAR(255),
    Subject NVARCHAR(255),
    ClientId NVARCHAR(255),
    IssuedUtc DATETIME,
    ExpiresUtc DATETIME,
    SessionId NVARCHAR(255),
    ProtectedTicket NVARCHAR(4000)
);

CREATE TABLE LichSuNguoiDung (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    NguoiDungId INT,
    ThucHien NVARCHAR(1000),
    ThoiGian DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE Error (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId NVARCHAR(255),
    Exception NVARCHAR(4000),
    Message NVARCHAR(4000),
    Everything NVARCHAR(4000),
    IpAddress NVARCHAR(100),
    UserAgent NVARCHAR(1000),
    PathAndQuery NVARCHAR(2000),
    HttpReferer NVARCHAR(2000),
    CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- Seed rows: the root menu (SecurityCache names Id 60), the root administrative unit (named "Root"), the function 1 that menus check,
-- the group Administrators, one unit and its administrator (password Admin@123, stored as MD5 hex),
-- and the unit 3707 and the groups 52, 80, 58 that the Excel import puts users under.
INSERT INTO Menu (Id, Ten, An, ThuTu) VALUES (60, 'Root', 0, 0);
INSERT INTO DonViHanhChinh (Id, Ten, ThuTu) VALUES (1, 'Root', 0);
INSERT INTO ChucNang (Id, Ten) VALUES (1, 'Quản trị hệ thống');
INSERT INTO NhomQuyen (Id, Ten, MoTa, IsSystem) VALUES (1, 'Administrators', 'Quản trị hệ thống', 1);
INSERT INTO PhongBan (Id, Ten, MaPhongBan, Loai, ThuTu) VALUES (1, 'Đơn vị quản trị', 'QT', 'donvi', 1);
INSERT INTO PhongBan (Id, Ten, Loai, ThuTu) VALUES (3707, 'Đơn vị phần mềm', 'donvi', 2);
INSERT INTO NhomQuyen (Id, Ten) VALUES (52, 'Nhóm Quản trị đơn vị phần mềm');
INSERT INTO NhomQuyen (Id, Ten) VALUES (80, 'Nhóm Thụ lý có nhiều người ủy quyền');
INSERT INTO NhomQuyen (Id, Ten) VALUES (58, 'Nhóm Trưởng phòng');
INSERT INTO NguoiDung (Id, DonViId, TenDangNhap, TenDayDu, MatKhau, HoVaTenDem, Ten, Email, KhongChoDangNhap, DaXoa)
    VALUES (1, 1, 'admin', 'Quản trị viên', '0e7517141fb53f21ee439b355b5a1d0a', 'Quản trị', 'viên', 'admin@security.local', 0, 0);
INSERT INTO NguoiDungThuocNhomQuyen (NguoiDungId, NhomQuyenId) VALUES (1, 1);
INSERT INTO NhanVien (NguoiDungId, PhongBanId, ThuocDonViId, NguoiDaiDienPB, ThuTu) VALUES (1, 1, 1, 0, 1);

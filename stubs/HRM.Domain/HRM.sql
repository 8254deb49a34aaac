-- Stands in for the HRM system's database: the tables and columns the project reads through HRM.Domain
-- (SQLite DDL). Oid keys and references are GUIDs stored as lowercase text ('xxxxxxxx-xxxx-...'),
-- the form Guid.ToString() gives, since the project compares them as Oid='<guid>'.
CREATE TABLE IF NOT EXISTS ChucVu (
    Oid TEXT PRIMARY KEY,
    TenChucVu NVARCHAR(255)
);
CREATE TABLE IF NOT EXISTS BoPhan (
    Oid TEXT PRIMARY KEY,
    TenBoPhan NVARCHAR(255),
    MaQuanLy NVARCHAR(50),
    BoPhanCha TEXT
);
CREATE TABLE IF NOT EXISTS TinhTrang (
    Oid TEXT PRIMARY KEY,
    TenTinhTrang NVARCHAR(255),
    DaNghiViec BIT
);
CREATE TABLE IF NOT EXISTS HoSo (
    Oid TEXT PRIMARY KEY,
    Ho NVARCHAR(255),
    Ten NVARCHAR(100),
    NgaySinh DATETIME,
    Email NVARCHAR(255),
    DienThoaiDiDong NVARCHAR(50),
    CMND NVARCHAR(50),
    NgayCap DATETIME,
    GCRecord INT
);
CREATE TABLE IF NOT EXISTS NhanVien (
    Oid TEXT PRIMARY KEY,
    BoPhan TEXT,
    TinhTrang TEXT
);
CREATE TABLE IF NOT EXISTS ThongTinNhanVien (
    Oid TEXT PRIMARY KEY,
    ChucVu TEXT
);

// Stands in for the sign-in service that issues bearer tokens (the real one is not part of
// this project). It checks an e-mail and password against the NguoiDung table and prints a
// signed JWT that QUADARIO.Security.Jwt.JwtHandler accepts.
//
//   mono stubs/SignIn/bin/SignIn.exe <email> <password> [<path of src/>]
//
// It reads the same database and key as the service: src/Web.config (appSettings
// "JwtSigningKey", connection string NDContext) with |DataDirectory| = src/App_Data.
// src/ is the third argument, else the SECURITY_SRC environment variable, else the first
// folder named "src" holding a Web.config found going up from the exe's folder.
// Mono ignores AppDomain.SetData("APP_CONFIG_FILE"), so the work runs in a second AppDomain
// whose ConfigurationFile is src/Web.config.
// Exit code: 0 and the token on stdout; 1 (refused) or 2 (usage, setup) with a message on stderr.
using Microsoft.IdentityModel.Tokens;
using PSC.UseFul;
using QUADARIO.Security;
using QUADARIO.Security.Jwt;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Text;

namespace SignIn
{
    public static class Program
    {
        public const int ThoiHanGio = 8;

        public static int Main(string[] args)
        {
            if (!AppDomain.CurrentDomain.IsDefaultAppDomain())
                return DangNhap(args[0], args[1]);

            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono SignIn.exe <email> <password> [<path of src/>]");
                return 2;
            }
            string src = TimThuMucSrc(args.Length > 2 ? args[2] : Environment.GetEnvironmentVariable("SECURITY_SRC"));
            if (src == null)
            {
                Console.Error.WriteLine("src/Web.config not found: pass the path of src/ as third argument or set SECURITY_SRC.");
                return 2;
            }
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = Path.Combine(src, "Web.config")
            };
            var domain = AppDomain.CreateDomain("SignIn", null, setup);
            domain.SetData("DataDirectory", Path.Combine(src, "App_Data"));
            return domain.ExecuteAssembly(typeof(Program).Assembly.Location, args);
        }

        private static string TimThuMucSrc(string duongDan)
        {
            if (!string.IsNullOrEmpty(duongDan))
                return File.Exists(Path.Combine(duongDan, "Web.config")) ? Path.GetFullPath(duongDan) : null;
            var thuMuc = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            for (; thuMuc != null; thuMuc = thuMuc.Parent)
            {
                string src = Path.Combine(thuMuc.FullName, "src");
                if (File.Exists(Path.Combine(src, "Web.config")))
                    return src;
            }
            return null;
        }

        // Not inlined so that NDContext is first touched inside the AppDomain that reads Web.config.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int DangNhap(string email, string matKhau)
        {
            try
            {
                string key = ConfigurationManager.AppSettings[JwtHandler.KeyName];
                if (string.IsNullOrEmpty(key))
                {
                    Console.Error.WriteLine("appSettings \"" + JwtHandler.KeyName + "\" is missing in Web.config.");
                    return 2;
                }
                var nguoiDung = NDContext.NguoiDungs.Single("Email = @0", email);
                if (nguoiDung == null || nguoiDung.MatKhau != matKhau.AsEncodeMD5())
                {
                    Console.Error.WriteLine("Sign-in refused: wrong e-mail or password.");
                    return 1;
                }
                if (nguoiDung.KhongChoDangNhap == true)
                {
                    Console.Error.WriteLine("Sign-in refused: the account may not sign in (KhongChoDangNhap).");
                    return 1;
                }
                Console.WriteLine(TaoToken(key, nguoiDung));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Sign-in failed: " + ex);
                return 2;
            }
        }

        /// <summary>
        /// Claims read by BaseApiController: name = e-mail, userId, donViId, phongBanId (first
        /// NhanVien row, left out when none), one role per NhomQuyen name.
        /// </summary>
        public static string TaoToken(string key, NguoiDung nguoiDung)
        {
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, nguoiDung.Email),
                new Claim("userId", nguoiDung.Id.ToString())
            };
            if (nguoiDung.DonViId != null)
                claims.Add(new Claim("donViId", nguoiDung.DonViId.Value.ToString()));
            var nhanVien = NDContext.NhanViens.All("NguoiDungId = @0", "Id", 0, nguoiDung.Id).FirstOrDefault();
            if (nhanVien != null && nhanVien.PhongBanId != null)
                claims.Add(new Claim("phongBanId", nhanVien.PhongBanId.Value.ToString()));
            foreach (var nhomQuyen in NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung(nguoiDung.Id))
            {
                if (!string.IsNullOrEmpty(nhomQuyen.Ten))
                    claims.Add(new Claim(ClaimTypes.Role, nhomQuyen.Ten));
            }

            // Same claim-type map and key encoding as JwtHandler validates with.
            var handler = JwtHandler.TaoHandler();
            var now = DateTime.UtcNow;
            var descriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                IssuedAt = now,
                NotBefore = now,
                Expires = now.AddHours(ThoiHanGio),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256)
            };
            return handler.WriteToken(handler.CreateToken(descriptor));
        }
    }
}

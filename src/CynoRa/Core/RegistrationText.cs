/*
 * Holds the Vietnamese form labels and validation messages, and LocalizeResponse turns the
 * server's reply text into one of them. LocalizeResponse first tries exact matches against fixed
 * server strings, then checks the two success prefixes in order. Anything else returns mapped
 * false with UnknownResponse, so an unrecognized reply is never shown raw. Several server errors
 * reuse the constants behind RegisterClient's local checks, so a form rejected locally or by the
 * server reads the same.
 */
namespace CynoRa.Core;

/// <summary>Vietnamese texts for account registration and its validation messages.</summary>
public static class RegistrationText
{
    public const string Title = "Đăng Ký Tài Khoản";
    /// <summary>
    /// The 5-16 range shown here and in the length messages restates the bounds RegisterClient
    /// enforces; the two must change together.
    /// </summary>
    public const string AccountLabel = "Tên tài khoản (5-16 ký tự chữ thường, số):";
    public const string PasswordLabel = "Mật khẩu (5-16 ký tự):";
    public const string SuperPasswordLabel = "Mật khẩu cấp 2 / Mã an toàn:";
    public const string RememberAccount = "Ghi nhớ tài khoản trên máy này";
    public const string Cancel = "Hủy";
    public const string Register = "Đăng Ký";
    /// <summary>
    /// Passed as the label to the Password* methods; PasswordEmpty(SuperPasswordName) yields the
    /// empty-field message naming the high-level password.
    /// </summary>
    public const string PasswordName = "Mật khẩu";
    public const string SuperPasswordName = "Mật khẩu cấp cao";
    public const string AccountEmpty = "Tài khoản không được để trống";
    public const string AccountLength = "Tài khoản phải dài 5-16 ký tự";
    public const string AccountUppercase = "Tài khoản không được chứa chữ hoa";
    public const string AccountSpecial = "Tài khoản không được chứa ký tự đặc biệt";
    public const string NoResponse = "Không có phản hồi từ server";
    public const string UnknownResponse =
        "Chưa nhận diện được phản hồi của máy chủ. Vui lòng liên hệ hỗ trợ.";
    public const string RegistrationSucceeded =
        "Đăng ký thành công! Hãy lưu lại tài khoản và mật khẩu cấp cao của bạn.";
    /// <summary>
    /// Shown when the server reply starts with the password-change success prefix; RegisterClient
    /// still reports such a reply as unsuccessful.
    /// </summary>
    public const string PasswordChanged = "Đổi mật khẩu thành công!";

    public static string PasswordEmpty(string label) => $"{label} không được để trống";
    public static string PasswordLength(string label) => $"{label} phải dài 5-16 ký tự";
    public static string PasswordSpecial(string label) => $"{label} không được chứa ký tự đặc biệt";

    /// <summary>Maps known server successes and failures to Vietnamese. Unknown text yields
    /// UnknownResponse with mapped set to false.</summary>
    public static (bool mapped, string message) LocalizeResponse(string raw) => raw switch
    {
        "账号不能为空" => (true, AccountEmpty),
        "账号长度为5-16位" => (true, AccountLength),
        "账号不能含有非法字符" => (true, "Tài khoản chứa ký tự không hợp lệ"),
        "账号不能含有特殊字符" => (true, AccountSpecial),
        "账号不能含有大写字母" => (true, AccountUppercase),
        "密码长度为5-16位" => (true, PasswordLength(PasswordName)),
        "密码含有非法字符" => (true, "Mật khẩu chứa ký tự không hợp lệ"),
        "密码不能含有特殊字符" => (true, PasswordSpecial(PasswordName)),
        "账号已存在" => (true, "Tài khoản đã tồn tại"),
        "超级密码不正确" => (true, "Mật khẩu cấp cao không đúng"),
        "账号不存在" => (true, "Tài khoản không tồn tại"),
        "超级密码不能为空" => (true, PasswordEmpty(SuperPasswordName)),
        _ => raw.StartsWith("注册成功", StringComparison.Ordinal) ? (true, RegistrationSucceeded)
           : raw.StartsWith("修改密码成功", StringComparison.Ordinal) ? (true, PasswordChanged)
           : (false, UnknownResponse)
    };
}

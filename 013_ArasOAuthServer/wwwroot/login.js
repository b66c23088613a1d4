// Encrypts the password with the signing certificate's RSA public key (PKCS#1 v1.5, as the
// server decrypts it) and posts it as EncryptedPassword; the plain password is never sent.
(function () {
    var form = document.getElementById("login");
    function read(bytes, at) { // one DER element: [start of content, end of content]
        var length = bytes[at + 1], start = at + 2;
        if (length & 0x80) {
            var count = length & 0x7f;
            length = 0;
            for (var i = 0; i < count; i++) length = length * 256 + bytes[start + i];
            start += count;
        }
        return [start, start + length];
    }
    function toBigInt(bytes) {
        var value = 0n;
        bytes.forEach(function (b) { value = value * 256n + BigInt(b); });
        return value;
    }
    function modPow(base, exponent, modulus) {
        var result = 1n;
        for (base %= modulus; exponent > 0n; exponent >>= 1n, base = base * base % modulus) {
            if (exponent & 1n) result = result * base % modulus;
        }
        return result;
    }
    function encrypt(keyBase64, text) {
        var der = Uint8Array.from(atob(keyBase64.replace(/\s/g, "")), function (c) { return c.charCodeAt(0); });
        var algorithm = read(der, read(der, 0)[0]);        // SEQUENCE { algorithm, BIT STRING }
        var key = read(der, read(der, algorithm[1])[0] + 1); // BIT STRING: unused-bits byte, then SEQUENCE { n, e }
        var n = read(der, key[0]), e = read(der, n[1]);
        var modulus = toBigInt(der.slice(n[0], n[1])), exponent = toBigInt(der.slice(e[0], e[1]));
        var size = (modulus.toString(16).length + 1) >> 1;
        var message = new TextEncoder().encode(text);
        var padding = new Uint8Array(size - message.length - 3);
        crypto.getRandomValues(padding);
        for (var i = 0; i < padding.length; i++) while (padding[i] === 0) padding[i] = crypto.getRandomValues(new Uint8Array(1))[0];
        var block = new Uint8Array(size);
        block[1] = 2;
        block.set(padding, 2);
        block.set(message, padding.length + 3);
        var hex = modPow(toBigInt(block), exponent, modulus).toString(16).padStart(size * 2, "0");
        return btoa(hex.match(/../g).map(function (h) { return String.fromCharCode(parseInt(h, 16)); }).join(""));
    }
    form.addEventListener("submit", function () {
        document.getElementById("encryptedPassword").value = encrypt(form.dataset.key, document.getElementById("password").value);
    });
})();

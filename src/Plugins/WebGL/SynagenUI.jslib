// WebGL player plugin behind WebGLPageTransport's two "__Internal" imports.
mergeInto(LibraryManager.library, {
  // Game to page: the JSON-RPC envelope, as a "synagenui" event on window.
  SynagenUI_Send: function (json) {
    window.dispatchEvent(new CustomEvent("synagenui", { detail: UTF8ToString(json) }));
  },

  // Page to game: window.SynagenUI_Send(json) reaches WebGLPageTransport.OnJsMessage.
  SynagenUI_InstallReceiver: function () {
    window.SynagenUI_Send = function (json) {
      SendMessage("SynagenUIBridge", "OnJsMessage", json);
    };
  },
});

<%@ Control Language="C#" %>
<p>No comments have been entered for this penalty run.</p>
